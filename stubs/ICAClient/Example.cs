// WFICALib's short example, run against the ICA client control's stand-in (ClientControl.cs).
// For each event interface it does what the runtime's COM event binding does for a caller: it
// creates the library's event provider with the control object and calls its add_/remove_ methods.
// Usage: ICAClient.exe [text [number]]  (the values the fired events carry)
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace ICAClient
{
    public static class Example
    {
        private static string s_text = "sample";
        private static int s_number = 7;

        public static void Main(string[] args)
        {
            if (args.Length > 0)
                s_text = args[0];
            if (args.Length > 1)
                s_number = int.Parse(args[1]);
            ClientControl control = new ClientControl();
            foreach (string name in ClientControl.EventInterfaces.Keys)
                Run(control, name);
        }

        private static void Run(ClientControl control, string name)
        {
            Assembly lib = typeof(WFICALib.window).Assembly;
            IDisposable provider = (IDisposable)Activator.CreateInstance(lib.GetType("WFICALib." + name + "_EventProvider"), control);
            MethodInfo[] events = lib.GetType("WFICALib." + name + "_SinkHelper").GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            Delegate[] handlers = new Delegate[events.Length];
            for (int i = 0; i < events.Length; i++)
            {
                MethodInfo add = provider.GetType().GetMethod("add_" + events[i].Name);
                handlers[i] = Handler(add.GetParameters()[0].ParameterType, name + "." + events[i].Name);
                add.Invoke(provider, new object[] { handlers[i] });
            }
            Console.WriteLine("== " + name + ": one handler added for each of its " + events.Length + " events");
            FireAll(control, name, events);
            // The first handler stays until Dispose: under Mono, removing a provider's last handler
            // ends in Marshal.ReleaseComObject's exception, as the stand-in is no COM object.
            for (int i = 1; i < events.Length; i++)
                provider.GetType().GetMethod("remove_" + events[i].Name).Invoke(provider, new object[] { handlers[i] });
            Console.WriteLine("== " + name + ": all handlers removed but the " + events[0].Name + " one");
            FireAll(control, name, events);
            provider.Dispose();
            Console.WriteLine("== " + name + ": provider disposed");
            FireAll(control, name, events);
        }

        private static void FireAll(ClientControl control, string name, MethodInfo[] events)
        {
            foreach (MethodInfo e in events)
                control.Fire(name, e.Name, e.GetParameters().Select(p => p.ParameterType == typeof(string) ? s_text
                    : p.ParameterType == typeof(int) ? s_number + p.Position : (object)new Window(s_number)).ToArray());
        }

        // A handler of the given delegate type that prints the event's name and the values it received.
        private static Delegate Handler(Type type, string label)
        {
            ParameterExpression[] ps = type.GetMethod("Invoke").GetParameters().Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
            Expression values = Expression.NewArrayInit(typeof(object), ps.Select(p => Expression.Convert(p, typeof(object))));
            return Expression.Lambda(type, Expression.Call(typeof(Example).GetMethod("Print", BindingFlags.NonPublic | BindingFlags.Static), Expression.Constant(label), values), ps).Compile();
        }

        private static void Print(string label, object[] values)
        {
            Console.WriteLine("  " + label + "(" + string.Join(", ", values) + ")");
        }
    }
}
