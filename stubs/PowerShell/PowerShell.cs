// Stand-in for the PowerShell engine (System.Management.Automation.PowerShell). It runs each script
// line of the forms `$v.Member = value` and `$v.Method(value, ...)` on the runspace's variables, by
// reflection; a value is a quoted string, a number, $true, $false, $null, `$v.Member` or
// `$v.Method(...)`, converted to the member's type. Blank lines and # comments are skipped; any
// other line, or a call that throws, becomes an error record and the run goes on.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Management.Automation.Runspaces;
using System.Reflection;

namespace System.Management.Automation
{
    public class ErrorRecord
    {
        private Exception m_exception;

        internal ErrorRecord(Exception exception) { m_exception = exception; }

        public Exception Exception { get { return m_exception; } }

        public override string ToString() { return m_exception.Message; }
    }

    public class PSDataStreams
    {
        private List<ErrorRecord> m_error = new List<ErrorRecord>();

        public List<ErrorRecord> Error { get { return m_error; } }
    }

    public class PowerShell : IDisposable
    {
        private const BindingFlags Members = BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase;
        private string m_script = "";
        private PSDataStreams m_streams = new PSDataStreams();
        private string m_line;
        private int m_pos;

        public Runspace Runspace { get; set; }

        public PSDataStreams Streams { get { return m_streams; } }

        /// <summary>
        /// No runspace is made here. Unless the caller sets Runspace, each script line ends as an
        /// error record, whereas the real Create runs on a default runspace.
        /// </summary>
        public static PowerShell Create()
        {
            return new PowerShell();
        }

        public PowerShell AddScript(string script)
        {
            m_script += script + "\n";
            return this;
        }

        /// <summary>
        /// Returns nothing in this stub, whereas the real Invoke returns the pipeline's output
        /// objects.
        /// </summary>
        public void Invoke()
        {
            foreach (string line in m_script.Split('\n'))
            {
                m_line = line.Trim();
                m_pos = 0;
                if (m_line.Length == 0 || m_line[0] == '#') { continue; }
                try
                {
                    object target;
                    string member = Reference(out target);
                    Skip();
                    if (Next('='))
                    {
                        object value = Value();
                        End();
                        FieldInfo f = target.GetType().GetField(member, Members);
                        if (f != null) { f.SetValue(target, To(value, f.FieldType)); }
                        else { PropertyInfo p = Property(target, member); p.SetValue(target, To(value, p.PropertyType), null); }
                    }
                    else
                    {
                        Call(target, member);
                        End();
                    }
                }
                catch (Exception e)
                {
                    m_streams.Error.Add(new ErrorRecord(e is TargetInvocationException ? e.InnerException : e));
                }
            }
        }

        /// <summary>
        /// Releases nothing in this stub, unlike the real Dispose, which frees the pipeline and its
        /// resources.
        /// </summary>
        public void Dispose() { }

        // $name.Member: returns Member, the variable's value in target
        private string Reference(out object target)
        {
            Skip();
            if (!Next('$')) { throw Error("expected $variable"); }
            string name = Name();
            if (!Runspace.SessionStateProxy.m_vars.TryGetValue(name, out target) || target == null) { throw Error("variable $" + name + " is not set"); }
            if (!Next('.')) { throw Error("expected .Member after $" + name); }
            return Name();
        }

        private object Value()
        {
            Skip();
            if (m_pos >= m_line.Length) { throw Error("missing value"); }
            char c = m_line[m_pos];
            if (c == '"' || c == '\'')
            {
                string s = "";
                for (m_pos++; ; m_pos++)
                {
                    if (m_pos >= m_line.Length) { throw Error("unterminated string"); }
                    if (m_line[m_pos] == c && !(m_pos + 1 < m_line.Length && m_line[m_pos + 1] == c)) { break; }
                    if (m_line[m_pos] == c) { m_pos++; } //a doubled quote is one quote
                    s += m_line[m_pos];
                }
                m_pos++;
                return s;
            }
            if (c == '$')
            {
                int start = m_pos++;
                string name = Name().ToLowerInvariant();
                if (name == "true") { return true; }
                if (name == "false") { return false; }
                if (name == "null") { return null; }
                m_pos = start;
                object target;
                string member = Reference(out target);
                if (m_pos < m_line.Length && m_line[m_pos] == '(') { return Call(target, member); }
                FieldInfo f = target.GetType().GetField(member, Members);
                return f != null ? f.GetValue(target) : Property(target, member).GetValue(target, null);
            }
            int begin = m_pos;
            while (m_pos < m_line.Length && "0123456789.+-eE".IndexOf(m_line[m_pos]) >= 0) { m_pos++; }
            string number = m_line.Substring(begin, m_pos - begin);
            long l;
            if (long.TryParse(number, NumberStyles.Integer, CultureInfo.InvariantCulture, out l)) { return l; }
            double d;
            if (double.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) { return d; }
            throw Error("unrecognized value");
        }

        // (value, ...) after target.method: calls the method with as many parameters, the missing ones optional
        private object Call(object target, string method)
        {
            if (!Next('(')) { throw Error("expected ( or ="); }
            List<object> args = new List<object>();
            Skip();
            if (!Next(')'))
            {
                do { args.Add(Value()); Skip(); } while (Next(','));
                if (!Next(')')) { throw Error("expected )"); }
            }
            foreach (MethodInfo m in target.GetType().GetMethods(Members))
            {
                ParameterInfo[] ps = m.GetParameters();
                if (string.Compare(m.Name, method, StringComparison.OrdinalIgnoreCase) != 0 || ps.Length < args.Count) { continue; }
                if (ps.Length > args.Count && !ps[args.Count].IsOptional) { continue; }
                object[] values = new object[ps.Length];
                for (int i = 0; i < ps.Length; i++)
                {
                    values[i] = i < args.Count ? To(args[i], ps[i].ParameterType) : ps[i].DefaultValue;
                }
                return m.Invoke(target, values);
            }
            throw Error(string.Format("no method {0} taking {1} argument(s)", method, args.Count));
        }

        private PropertyInfo Property(object target, string member)
        {
            PropertyInfo p = target.GetType().GetProperty(member, Members);
            if (p == null) { throw Error("no member " + member); }
            return p;
        }

        private static object To(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value)) { return value; }
            if (type.IsEnum) { return value is string ? Enum.Parse(type, (string)value, true) : Enum.ToObject(type, value); }
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        private string Name()
        {
            int start = m_pos;
            while (m_pos < m_line.Length && (char.IsLetterOrDigit(m_line[m_pos]) || m_line[m_pos] == '_')) { m_pos++; }
            if (m_pos == start) { throw Error("expected a name"); }
            return m_line.Substring(start, m_pos - start);
        }

        private bool Next(char c)
        {
            if (m_pos < m_line.Length && m_line[m_pos] == c) { m_pos++; return true; }
            return false;
        }

        private void Skip()
        {
            while (m_pos < m_line.Length && char.IsWhiteSpace(m_line[m_pos])) { m_pos++; }
        }

        private void End()
        {
            Skip();
            if (m_pos != m_line.Length) { throw Error("unexpected text"); }
        }

        private Exception Error(string what)
        {
            return new FormatException(string.Format("{0} at column {1}: {2}", what, m_pos + 1, m_line));
        }
    }
}
