using System.Runtime.CompilerServices;

// The event providers are internal; the tests drive them directly.
[assembly: InternalsVisibleTo("Tests")]
