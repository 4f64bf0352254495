using System;

namespace PASystemDetails
{
    /// <summary>
    /// Entry point that runs the inventory scripts and turns any unexpected failure into a fixed
    /// exit code.
    /// </summary>
    class Program
    {
        static void Main()
        {
            try
            {
                RunScripts run_scripts = new RunScripts();
                string json = run_scripts.StartScripts();
                Console.WriteLine(json);
            }
            catch (Exception e)
            {
                String exception = e.ToString();
                // Every caught exception ends the process with exit code 7, whatever its type.
                Environment.Exit(7);
            }
        }
    }
}
