// Stand-in for the PowerShell engine's runspaces (System.Management.Automation.Runspaces): a runspace
// only holds the variables a script sees.
using System;
using System.Collections.Generic;

namespace System.Management.Automation.Runspaces
{
    public static class RunspaceFactory
    {
        public static Runspace CreateRunspace()
        {
            return new Runspace();
        }
    }

    public class Runspace : IDisposable
    {
        private SessionStateProxy m_state = new SessionStateProxy();

        public SessionStateProxy SessionStateProxy { get { return m_state; } }

        public void Open() { }

        public void Dispose() { }
    }
}

namespace System.Management.Automation
{
    public class SessionStateProxy
    {
        // Variable names are case-insensitive, as in PowerShell.
        internal Dictionary<string, object> m_vars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public void SetVariable(string name, object value)
        {
            m_vars[name] = value;
        }
    }
}
