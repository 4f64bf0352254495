// Stands in for the monitoring service's HTTP side: /SIMPLEREQUEST?RID=n (reply "RC:<code>\n<data>")
// and the external API /?API=NAME&..., answered from the state in ServiceData; every request printed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ReqRespDNClient;

namespace MonitorService
{
    public class Server
    {
        const int RID_GET_LONG_RUNNING_TXN_RESULT = 40;
        // A request not answered within this time is turned into a long-running transaction.
        const int LongRunMs = 1000;

        static readonly object s_printLock = new object();
        readonly HttpListener m_listener = new HttpListener();
        readonly ServiceData m_data;
        readonly Dictionary<uint, Task<Reply>> m_async = new Dictionary<uint, Task<Reply>>();
        uint m_lastAsyncID = 0;

        public Server(int port, string dataFile)
        {
            m_data = new ServiceData(dataFile);
            m_listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
        }

        public static void Print(string format, params object[] args)
        {
            lock (s_printLock)
            {
                Console.Out.WriteLine(format, args);
                Console.Out.Flush();
            }
        }

        public void Start()
        {
            m_listener.Start();
            Thread t = new Thread(Listen);
            t.IsBackground = true;
            t.Start();
        }

        public void Stop()
        {
            m_listener.Close();
        }

        void Listen()
        {
            while (m_listener.IsListening)
            {
                try
                {
                    HttpListenerContext ctx = m_listener.GetContext();
                    ThreadPool.QueueUserWorkItem(o => Handle(ctx));
                }
                catch (Exception)
                {
                    return;
                }
            }
        }

        void Handle(HttpListenerContext ctx)
        {
            int status = 200;
            string text;
            string rid = ctx.Request.QueryString["RID"];
            string api = ctx.Request.QueryString["API"];
            string session = ctx.Request.Headers["APP_SESSIONID"];
            string sid = (session == null) ? "" : "[SID " + session + "] ";
            if (ctx.Request.Url.AbsolutePath == "/SIMPLEREQUEST" && rid != null)
            {
                byte[] body;
                using (MemoryStream ms = new MemoryStream())
                {
                    ctx.Request.InputStream.CopyTo(ms);
                    body = ms.ToArray();
                }
                string payload = Decode(body);
                uint ridNum;
                Reply r = uint.TryParse(rid, out ridNum)
                    ? Simple(ridNum, payload, session)
                    : new Reply(Request.rrCode.E_UNKNOWN_REQUESTID, "");
                Print("RID {0} RC {1} {2}{3}", rid, r.Code, sid, OneLine(r.Log ?? payload));
                text = string.Format("RC:{0}\n{1}", r.Code, r.Data);
            }
            else if (api != null)
            {
                status = m_data.Api(api, ctx.Request.QueryString, out text);
                Print("API {0} {1} HTTP {2} {3}{4}", api, ctx.Request.Url.Query, status, sid, OneLine(text));
            }
            else
            {
                status = 404;
                text = "Unknown request";
                Print("UNKNOWN {0}", ctx.Request.Url);
            }
            byte[] bytes = new UTF8Encoding(false).GetBytes(text);
            ctx.Response.StatusCode = status;
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }

        // A request that takes longer than LongRunMs is answered E_LONG_RUNNING_TXN with its ASYNCREQID;
        // RID 40 then gives its result when it is done.
        Reply Simple(uint rid, string payload, string session)
        {
            Task<Reply> task;
            uint asyncID;
            if (rid == RID_GET_LONG_RUNNING_TXN_RESULT)
            {
                lock (m_async)
                {
                    try
                    {
                        if (!uint.TryParse(ServiceData.Field(payload, "ASYNCREQID"), out asyncID) || !m_async.TryGetValue(asyncID, out task))
                        {
                            return new Reply(Request.rrCode.E_BAD_OR_MISSING_PARAMS, "");
                        }
                    }
                    catch (System.Xml.XmlException)
                    {
                        return new Reply(Request.rrCode.E_MALFORMED_DATA, "");
                    }
                }
            }
            else
            {
                task = Task.Run(() => m_data.Handle(rid, payload, session));
                lock (m_async)
                {
                    asyncID = ++m_lastAsyncID;
                    m_async[asyncID] = task;
                }
            }
            if (task.Wait(LongRunMs))
            {
                lock (m_async)
                {
                    m_async.Remove(asyncID);
                }
                return task.Result;
            }
            return new Reply(Request.rrCode.E_LONG_RUNNING_TXN, string.Format("<ASYNCREQID>{0}</ASYNCREQID>", asyncID));
        }

        // UTF-16LE (what Request sends by default) unless the bytes are UTF-8 text without NULs.
        static string Decode(byte[] body)
        {
            try
            {
                string s = new UTF8Encoding(false, true).GetString(body);
                if (s.IndexOf('\0') < 0)
                {
                    return s;
                }
            }
            catch (ArgumentException)
            {
            }
            return Encoding.Unicode.GetString(body);
        }

        static string OneLine(string s)
        {
            return s.Replace("\r", "\\r").Replace("\n", "\\n");
        }
    }

    public class Reply
    {
        public uint Code;
        public string Data;
        // What the request log shows instead of the payload, if set.
        public string Log;

        public Reply(Request.rrCode code, string data, string log = null)
        {
            Code = (uint)code;
            Data = data;
            Log = log;
        }
    }
}
