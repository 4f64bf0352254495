// Stand-in for the ICA client control, which cannot run here: only the part WFICALib's event
// providers use. It is a connection-point container with one connection point per requested IID;
// a connection point keeps the advised sinks by cookie, and the control fires an event by calling
// the method of that name on each advised sink, as IDispatch::Invoke does by name.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ICAClient
{
    public sealed class ClientControl : UCOMIConnectionPointContainer
    {
        /// <summary>The control's event interfaces by name, with the IIDs the providers ask for.</summary>
        public static readonly Dictionary<string, Guid> EventInterfaces = new Dictionary<string, Guid>
        {
            { "_IScreenShotEvents", new Guid("785a16e9-4e42-4c87-84ad-bfb4a60570a3") },
            { "_ISessionEvents", new Guid("24fd31db-3560-4c78-8950-30f03352d830") },
            { "_IMouseEvents", new Guid("24013613-ff51-4b50-9832-37fa561594ed") },
            { "_IKeyboardEvents", new Guid("8a5961df-314e-4b7c-b57f-aaf35ea33079") },
            { "_IWindowEvents", new Guid("49813e6d-17ff-41a1-9a7b-95c3d5b44185") },
            { "_IICAClientEvents", new Guid("238f6f82-b8b4-11cf-8771-00a024541ee3") },
        };

        private readonly Dictionary<Guid, ConnectionPoint> m_points = new Dictionary<Guid, ConnectionPoint>();

        public void FindConnectionPoint(ref Guid riid, out UCOMIConnectionPoint ppCP)
        {
            lock (m_points)
            {
                ConnectionPoint point;
                if (!m_points.TryGetValue(riid, out point))
                    m_points[riid] = point = new ConnectionPoint();
                ppCP = point;
            }
        }

        public void EnumConnectionPoints(out UCOMIEnumConnectionPoints ppEnum)
        {
            throw new NotImplementedException();
        }

        /// <summary>Fires an event of the named event interface on every sink advised for it.</summary>
        public void Fire(string eventInterface, string method, params object[] args)
        {
            ConnectionPoint point;
            lock (m_points)
                if (!m_points.TryGetValue(EventInterfaces[eventInterface], out point))
                    return;
            foreach (object sink in point.Sinks())
                sink.GetType().GetMethod(method).Invoke(sink, args);
        }
    }

    public sealed class ConnectionPoint : UCOMIConnectionPoint
    {
        private readonly SortedDictionary<int, object> m_sinks = new SortedDictionary<int, object>();
        private int m_lastCookie;

        public void Advise(object pUnkSink, out int pdwCookie)
        {
            lock (m_sinks)
            {
                pdwCookie = ++m_lastCookie;
                m_sinks.Add(pdwCookie, pUnkSink);
            }
        }

        public void Unadvise(int dwCookie)
        {
            lock (m_sinks)
                m_sinks.Remove(dwCookie);
        }

        internal object[] Sinks()
        {
            lock (m_sinks)
                return new List<object>(m_sinks.Values).ToArray();
        }

        public void GetConnectionInterface(out Guid pIID)
        {
            throw new NotImplementedException();
        }

        public void GetConnectionPointContainer(out UCOMIConnectionPointContainer ppCPC)
        {
            throw new NotImplementedException();
        }

        public void EnumConnections(out UCOMIEnumConnections ppEnum)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>A window of the control, as the session events pass it.</summary>
    public sealed class Window : WFICALib.window
    {
        public readonly int Handle;

        public Window(int handle)
        {
            Handle = handle;
        }

        public override string ToString()
        {
            return "window " + Handle;
        }
    }
}
