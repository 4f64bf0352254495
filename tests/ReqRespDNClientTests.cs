// Tests of ReqRespDNClient through Request and XMLArchive, against the monitoring-service stand-in on 127.0.0.1.
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Threading;
using ReqRespDNClient;
using Xunit;

namespace Tests
{
    public class ReqRespDNClientTests : IDisposable
    {
        const string Data = @"<service><user name='u' password='p' /><group id='0' name='G'><computer id='5' name='C5' /><computer id='6' name='C6' /></group>
<dex id='1'><A>one</A></dex><dex id='2' delay='2500'><S>slow</S></dex></service>";

        readonly string m_dir = Path.Combine(Path.GetTempPath(), "rrdn-" + Guid.NewGuid().ToString("N"));
        readonly MonitorService.Server m_server;
        readonly ushort m_port;

        public ReqRespDNClientTests()
        {
            Directory.CreateDirectory(m_dir);
            File.WriteAllText(Path.Combine(m_dir, "data.xml"), Data);
            m_port = (ushort)CommandLoopTests.FreePort();
            m_server = new MonitorService.Server(m_port, Path.Combine(m_dir, "data.xml"));
            m_server.Start();
            Request.sHostServer = "http://127.0.0.1";
            Request.sPort = m_port;
            // Tests change these statics (host null, port 1, alternate host), so each test starts
            // from the same values; both session IDs are cleared so a login is needed again.
            Request.sAlternateAPIHostServer = null;
            Request.sAlternateAPIHostPort = 0;
            Request.sLogFilePath = Path.Combine(m_dir, "log.txt");
            Request.sMaxLogFileSize = 20000000;
            Request.SetSessionID(null);
            Request.SetAPISessionID(null);
        }

        public void Dispose()
        {
            m_server.Stop();
            Request.sLogFilePath = null;
            Directory.Delete(m_dir, true);
        }

        static bool Send(uint rid, string payload, out string data, out Request.rrCode code, bool utf8 = false)
        {
            data = "";
            code = Request.rrCode.S_SUCCESS;
            Request r = new Request();
            r.bForceUTF8 = utf8;
            return r.SendRequest(rid, payload, ref data, ref code, false, "test");
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SendRequest_PutThenGet(bool utf8)
        {
            string data;
            Request.rrCode code;
            // Non-ASCII letters and an escaped ampersand must come back unchanged, with and
            // without forced UTF-8.
            Assert.True(Send(34, "<DEXID>7</DEXID><DATA><X>é &amp; ü</X></DATA>", out data, out code, utf8));
            Assert.True(Send(35, "<DEXID>7</DEXID>", out data, out code, utf8));
            Assert.Equal(Request.rrCode.S_SUCCESS, code);
            Assert.Equal("<X>é &amp; ü</X>", data);
        }

        [Fact]
        public void LoginCapturesSID_SentAsSessionHeader()
        {
            string data;
            Request.rrCode code;
            // Before logging in with the user from Data this request fails; afterwards it passes,
            // so the login left a session in place.
            Assert.False(Send(32, "", out data, out code));
            Assert.True(Send(30, "<USER>u</USER><PW>p</PW>", out data, out code));
            Assert.True(Send(32, "", out data, out code));
        }

        [Fact]
        public void FailingCode_False()
        {
            string data;
            Request.rrCode code;
            Assert.False(Send(999, "", out data, out code));
            Assert.Equal(Request.rrCode.E_UNKNOWN_REQUESTID, code);
        }

        [Fact]
        public void LongRunningReply_FollowedUp()
        {
            string data;
            Request.rrCode code;
            Assert.True(Send(35, "<DEXID>2</DEXID>", out data, out code));
            Assert.Equal(Request.rrCode.S_SUCCESS, code);
            Assert.Equal("<S>slow</S>", data);
        }

        [Theory]
        [InlineData(null, true, 35u, "Host not set")]
        [InlineData("http://127.0.0.1", false, 35u, "Port not set")]
        [InlineData("http://127.0.0.1", true, 0u, "RID not set")]
        public void UnsetHostPortRid_False(string host, bool port, uint rid, string logged)
        {
            string data;
            Request.rrCode code;
            Request.sHostServer = host;
            Request.sPort = port ? m_port : (ushort)0;
            // Each unset value makes the request fail and leaves the given message in the log.
            Assert.False(Send(rid, "<DEXID>1</DEXID>", out data, out code));
            Assert.Contains(logged, File.ReadAllText(Request.sLogFilePath));
            if (rid != 0)
            {
                Assert.False(new Request().SendExternalAPIRequest("GET_SERVER_LIST", "&GID=0", ref data, false, "test"));
            }
        }

        [Fact]
        public void QuickSendRequest()
        {
            string data = "";
            Request.rrCode code;
            new Request().QuickSendRequest(34, "<DEXID>9</DEXID><DATA><Q>1</Q></DATA>", false, "test");
            // QuickSendRequest gives no result back, so the put is polled for up to 100 × 100 ms =
            // 10 s.
            for (int i = 0; i < 100 && !Send(35, "<DEXID>9</DEXID>", out data, out code); i++)
            {
                Thread.Sleep(100);
            }
            Assert.Equal("<Q>1</Q>", data);
        }

        [Fact]
        public void SendExternalAPIRequest()
        {
            string data = "";
            // With the main port pointing at 1, only the alternate host and port can answer.
            Request.sPort = 1;
            Request.sAlternateAPIHostServer = "http://127.0.0.1";
            Request.sAlternateAPIHostPort = m_port;
            Request.SetAPISessionID("api-1");
            Assert.True(new Request().SendExternalAPIRequest("GET_SERVER_LIST", "GID=0&ALL=1&XML=1", ref data, false, "test"));
            Assert.Contains("<server id=\"5\" name=\"C5\"", data);
            Assert.Contains("<server id=\"6\" name=\"C6\"", data);
            // with retry on error, a call that succeeds is sent once
            string log = BraviRaTests.ServiceLog(() => new Request().SendExternalAPIRequest("GET_SERVER_LIST", "GID=0", ref data, true, "test"));
            // Splitting on the marker yields one piece more than its count, so 2 means it was
            // logged once.
            Assert.Equal(2, log.Split(new[] { "API GET_SERVER_LIST" }, StringSplitOptions.None).Length);
        }

        [Fact]
        public void Log_LineWritten_CutPastSizeLimit_Final()
        {
            string log = Request.sLogFilePath;
            // 600 characters against a 400 limit; after the next write the file starts with the
            // last 200 a's, so its oldest 100 characters were dropped.
            File.WriteAllText(log, new string('a', 300) + new string('b', 300));
            Request.sMaxLogFileSize = 400;
            Request.RecordErrMsg("Caller", "hello");
            string text = File.ReadAllText(log);
            Assert.StartsWith(new string('a', 200) + "b", text);
            Assert.Contains("Caller: hello", text);
            Request.RecordErrMsgFinal("Last", "bye");
            Assert.Contains("Last: bye", File.ReadAllText(log + "_final.txt"));
        }

        [Fact]
        public void UnhandledException_LoggedExit5()
        {
            string exe = Path.Combine(m_dir, "thrower.exe");
            // Builds a small program at test time that installs the handler and then throws with
            // nothing catching it.
            CompilerParameters pars = new CompilerParameters(new[] { typeof(Request).Assembly.Location, "System.Windows.Forms.dll" }, exe);
            pars.GenerateExecutable = true;
            CompilerResults res = new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(pars,
                "class P { static void Main(string[] a) { ReqRespDNClient.Request.sLogFilePath = a[0]; ReqRespDNClient.Request.EnableExceptionHandling(); throw new System.Exception(\"boom\"); } }");
            Assert.Empty(res.Errors);
            // The library is copied beside the program so mono can load it.
            File.Copy(typeof(Request).Assembly.Location, Path.Combine(m_dir, "ReqRespDNClient.dll"));
            string log = Path.Combine(m_dir, "thrower.log");
            Process p = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" \"" + log + "\"") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            // Draining standard output before waiting keeps a full pipe from blocking the child.
            p.StandardOutput.ReadToEnd();
            Assert.True(p.WaitForExit(60000));
            Assert.Equal(5, p.ExitCode);
            Assert.Contains("CurrentDomain_UnhandledException", File.ReadAllText(log));
            Assert.Contains("boom", File.ReadAllText(log));
        }

        [Fact]
        public void DotNetVersionsAndSChannelProtocols_FromRegistry()
        {
            MonitorService.HelperLauncher.SeedRegistry();
            Assert.Contains("4.8.04084", Request.GetInstalledDotNetVersions());
            Assert.Contains("3.5.30729.4926 Service Pack 1", Request.GetInstalledDotNetVersions());
            Assert.Contains(Request.GetSChannelSupportedProtocols(), p => p.Equals("TLS 1.2", StringComparison.OrdinalIgnoreCase));
        }

        [Theory]
        [InlineData("127.0.0.1", true)]
        [InlineData(" 10.1.2.3 ", true)]
        [InlineData("::1", true)]
        [InlineData("1.2.3", false)]
        [InlineData("host.example", false)]
        public void IsIPv4Orv6Address(string text, bool expected)
        {
            Assert.Equal(expected, Request.IsIPv4Orv6Address(text));
        }

        [Theory]
        [InlineData(SslPolicyErrors.None, true)]
        [InlineData(SslPolicyErrors.RemoteCertificateNameMismatch, false)]
        [InlineData(SslPolicyErrors.RemoteCertificateChainErrors, false)]
        [InlineData(SslPolicyErrors.RemoteCertificateNotAvailable, false)]
        public void ValidateServerCertificate(SslPolicyErrors errors, bool expected)
        {
            // Certificate, chain and sender are null, so only the policy flags decide: any flag
            // set fails.
            Assert.Equal(expected, Request.ValidateServerCertificate(null, null, null, errors));
        }

        [Fact]
        public void Archive_RepeatedNestedElements_ReadBackInOrder()
        {
            XMLArchive w = new XMLArchive(default(eXMLArchiveMode));
            w.WriteToArchive("N", 2u);
            foreach (string name in new[] { "first", "second" })
            {
                // Each using closes its element on dispose, so same-named siblings read back in
                // order and "After" is still found past them.
                using (new XMLStartElement(w, "Obj-X"))
                {
                    w.WriteToArchive("m_name", name);
                }
            }
            w.WriteToArchive("After", "end");
            XMLArchive r = new XMLArchive(eXMLArchiveMode.eLoad);
            r.SetXML(w.GetXML());
            uint n = 0;
            string s = null, names = "";
            r.ReadFromArchive("N", ref n, 0);
            for (uint i = 0; i < n; i++)
            {
                using (new XMLStartElement(r, "Obj-X"))
                {
                    r.ReadFromArchive("m_name", ref s, "");
                    names += s + ";";
                }
            }
            r.ReadFromArchive("After", ref s, "");
            Assert.Equal("first;second;end", names + s);
        }

        [Fact]
        public void Archive_EachValueType_RoundTrip()
        {
            XMLArchive w = new XMLArchive(eXMLArchiveMode.eSave);
            w.WriteToArchive("S", "<a & \"b\">");
            w.WriteToArchive("U", uint.MaxValue);
            w.WriteToArchive("I", -5);
            w.WriteToArchive("L", 1L << 40);
            // The third argument names a type; the value still reads back as the plain string "5".
            w.WriteToArchive("T", "5", "eMonitorType");
            XMLArchive r = new XMLArchive(eXMLArchiveMode.eLoad);
            r.SetXML(w.GetXML());
            string s = null, i = null, l = null, t = null;
            uint u = 0;
            r.ReadFromArchive("S", ref s, "");
            r.ReadFromArchive("U", ref u, 0);
            // The int and long are read into strings, showing their text form: 1 << 40 =
            // 1099511627776.
            r.ReadFromArchive("I", ref i, "");
            r.ReadFromArchive("L", ref l, "");
            r.ReadFromArchive("T", ref t, "");
            Assert.Equal(new[] { "<a & \"b\">", "4294967295", "-5", "1099511627776", "5" }, new[] { s, u.ToString(), i, l, t });
        }

        [Fact]
        public void Archive_MissingElement_Default()
        {
            XMLArchive r = new XMLArchive(eXMLArchiveMode.eLoad);
            // Defaults come back for a missing element, a non-numeric uint, and an element inside
            // a missing Obj-None, even though A exists at top level.
            r.SetXML("<A>x</A><B>notanumber</B>");
            string s = null, inner = null;
            uint u = 0, b = 0;
            r.ReadFromArchive("Z", ref s, "def");
            r.ReadFromArchive("Z", ref u, 7);
            r.ReadFromArchive("B", ref b, 9);
            using (new XMLStartElement(r, "Obj-None"))
            {
                r.ReadFromArchive("A", ref inner, "none");
            }
            Assert.Equal("def 7 9 none", string.Format("{0} {1} {2} {3}", s, u, b, inner));
        }
    }
}
