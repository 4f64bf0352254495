// Stand-in for the outside code CommandLine.Utility.Arguments (command-line parameter parser),
// written from its callers in BraviRa: -KEY=value, -KEY value, --KEY, /KEY:value.
using System.Collections.Generic;

namespace CommandLine.Utility
{
    public class Arguments
    {
        private Dictionary<string, string> m_params = new Dictionary<string, string>();

        /// <summary>The array given, unparsed.</summary>
        public string[] OrigArgs;

        public Arguments(string[] args)
        {
            OrigArgs = args;
            string pending = null;
            foreach (string arg in args)
            {
                string name = null;
                if (arg.StartsWith("--")) { name = arg.Substring(2); }
                else if (arg.StartsWith("-") || arg.StartsWith("/")) { name = arg.Substring(1); }
                if (name == null)
                {
                    //a value: belongs to the parameter before it, if that had none
                    if (pending != null) { m_params[pending] = arg.Trim('"', '\''); }
                    pending = null;
                    continue;
                }
                if (pending != null) { m_params[pending] = "true"; }
                pending = null;
                int sep = name.IndexOfAny(new char[] { '=', ':' });
                if (sep < 0) { pending = name; }
                else { m_params[name.Substring(0, sep)] = name.Substring(sep + 1).Trim('"', '\''); }
            }
            if (pending != null) { m_params[pending] = "true"; }
        }

        /// <summary>The parameter's value, "true" for one given without a value, null for a missing one.</summary>
        public string this[string name]
        {
            get
            {
                string value;
                return m_params.TryGetValue(name, out value) ? value : null;
            }
        }

        public bool Contains(string name)
        {
            return m_params.ContainsKey(name);
        }
    }
}
