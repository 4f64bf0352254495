using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Threading;
using BraviRa;
using CommandLine.Utility;
using ReqRespDNClient;
using Xunit;

namespace Tests
{
    // The service stand-in (stubs/MonitorService) in this process, on a free port, with a small data file.
    public class BraviRaService : IDisposable
    {
        public readonly int Port;
        /// <summary>
        /// Each fixture gets a fresh folder under the temp path, so fixtures do not share a data
        /// file; Dispose deletes the folder with everything in it.
        /// </summary>
        readonly string m_dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        readonly MonitorService.Server m_server;

        public BraviRaService()
        {
            Directory.CreateDirectory(m_dir);
            string data = Path.Combine(m_dir, "service.xml");
            // The tests depend on these ids. WEB01 is machine 11 in group 1, with monitor 301
            // (Disk, type 46) and monitor 302 (Ping, holding alert 9). WEB02 makes group 1 hold
            // two computers. WEB01 has only a Windows credential.
            File.WriteAllText(data, "<service><group id='0' name='All'><group id='1' name='Web'>"
                + "<computer id='11' name='WEB01'><inv id='1'>Windows Server</inv>"
                + "<monitor id='301' title='Disk' type='46' status='1'><custom name='Threshold'>80</custom><value name='LastFree'>42</value></monitor>"
                + "<monitor id='302' title='Ping' type='1' status='1'><alert id='9' text='t' acked='0' /></monitor></computer><computer id='12' name='WEB02' /></group></group>"
                + "<credential key='WEB01' type='Windows' user='svc' domain='EX' password='pw' /></service>");
            Port = CommandLoopTests.FreePort();
            m_server = new MonitorService.Server(Port, data);
            m_server.Start();
        }

        public void Dispose()
        {
            m_server.Stop();
            Directory.Delete(m_dir, true);
        }
    }

    public class BraviRaTests : IClassFixture<BraviRaService>, IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so these hold the values from before
        /// this test changed them. Dispose puts them back because Request keeps them in static
        /// fields shared by every test.
        /// </summary>
        readonly string m_host = Request.sHostServer, m_apiHost = Request.sAlternateAPIHostServer;
        readonly ushort m_port = Request.sPort, m_apiPort = Request.sAlternateAPIHostPort;

        public BraviRaTests(BraviRaService service)
        {
            // xUnit builds a new instance for each test, so each one starts against the fixture's
            // service with the session ID set to null and no alternate API host, whatever the last
            // test left.
            Request.sHostServer = "http://127.0.0.1";
            Request.sPort = (ushort)service.Port;
            Request.sAlternateAPIHostServer = null;
            Request.sAlternateAPIHostPort = 0;
            Request.SetSessionID(null);
        }

        public void Dispose()
        {
            Request.sHostServer = m_host;
            Request.sPort = m_port;
            Request.sAlternateAPIHostServer = m_apiHost;
            Request.sAlternateAPIHostPort = m_apiPort;
        }

        // What the service stand-in printed (one line per request) while the action ran.
        internal static string ServiceLog(Action a)
        {
            TextWriter old = Console.Out;
            StringWriter w = new StringWriter();
            Console.SetOut(w);
            try { a(); }
            finally { Console.SetOut(old); }
            return w.ToString();
        }

        static string Send(uint rid, string payload)
        {
            string reply = "";
            Request.rrCode rc = Request.rrCode.E_UNKNOWN;
            // This asserts only that the request went through; the result code in rc is not
            // checked.
            Assert.True(new Request().SendRequest(rid, payload, ref reply, ref rc, false, "test"));
            return reply;
        }

        static string Settings(string script, string user = "", uint skip = 0)
        {
            // MONID 301, MACHINEID 11 and COMPUTER WEB01 match the Disk monitor in the fixture's
            // data file, which the script-object tests read and change.
            XMLArchive a = new XMLArchive(eXMLArchiveMode.eSave);
            a.WriteToArchive("SCRIPT", script);
            a.WriteToArchive("MONID", 301u);
            a.WriteToArchive("COMPUTER", "WEB01");
            a.WriteToArchive("MACHINEID", 11u);
            a.WriteToArchive("MONTITLE", "Disk");
            a.WriteToArchive("USER", user);
            a.WriteToArchive("PASSWORD", "x");
            a.WriteToArchive("SKIPIMPERSONATE", skip);
            return a.GetXML();
        }

        // PUTs the settings under a new DEXID, runs the command's handler on it, returns its code and what it PUT.
        static uint Run(bool monitor, string settings, out string put)
        {
            // A random DEXID keeps runs apart on the shared service. RID 34 stores the settings
            // under it, and RID 35 reads back what the handler put.
            string dex = new Random().Next(1000, 1000000).ToString();
            Send(34, string.Format("<DEXID>{0}</DEXID><DATA>{1}</DATA>", dex, settings));
            Arguments cmd = new Arguments(new[] { "-DEXID=" + dex });
            uint code = monitor ? BraviRa.PowerShell.HandlePowerShellScriptMonitor(cmd, false) : BraviRa.PowerShell.HandlePowerShellScriptAction(cmd, false);
            put = Send(35, string.Format("<DEXID>{0}</DEXID>", dex));
            return code;
        }

        [Fact]
        public void ScriptObjReadsEveryFieldOfTheArchive()
        {
            PSMonScriptObj o = new PSMonScriptObj(false, "<SCRIPT>$obj.Details = 'x'</SCRIPT><MONID>301</MONID><COMPUTER>WEB01</COMPUTER><MACHINEID>11</MACHINEID>"
                + "<USER>u</USER><DOMAIN>d</DOMAIN><PASSWORD>p</PASSWORD><GROUPPATH>All\\Web</GROUPPATH><MONTITLE>Disk</MONTITLE><AC>1</AC><SKIPIMPERSONATE>1</SKIPIMPERSONATE>"
                + "<VARCOUNT>2</VARCOUNT><VAR0>a</VAR0><VAR1>b</VAR1><VAR2>c</VAR2><ALIAS>Front</ALIAS>");
            Assert.Equal(new object[] { "$obj.Details = 'x'", 301u, "WEB01", 11u, "All\\Web", "Disk", "Front" },
                new object[] { o.Script, o.MonID, o.ComputerName, o.MachineID, o.GroupPath, o.MonTitle, o.ComputerAlias });
            Assert.Equal(new[] { "u", "d", "p" }, new[] { o.TargetUsername, o.TargetDomain, o.TargetPassword });
            // VARCOUNT 2: VAR2 is not read
            Assert.Equal(new[] { "a", "b", "" }, new[] { o.Var0, o.Var1, o.Var2 });
            Assert.True(o.m_bSkipImpersonate);
        }

        [Theory]
        [InlineData("<AC>2</AC><SKIPIMPERSONATE>2</SKIPIMPERSONATE>")]
        [InlineData("<AC>0</AC><SKIPIMPERSONATE>0</SKIPIMPERSONATE>")]
        [InlineData("")]
        public void ScriptObjFlagsAreOnOnlyForOne(string flags)
        {
            // Only AC 1 opens the credentials, and only SKIPIMPERSONATE 1 skips impersonation; 0,
            // 2 or a missing tag leave both off.
            PSMonScriptObj o = new PSMonScriptObj(false, "<USER>u</USER><DOMAIN>d</DOMAIN><PASSWORD>p</PASSWORD>" + flags);
            Assert.False(o.m_bSkipImpersonate);
            Assert.Equal(new[] { "Not Available", "Not Available", "Not Available" }, new[] { o.TargetUsername, o.TargetDomain, o.TargetPassword });
        }

        [Fact]
        public void ScriptObjStatsAndValuesReachTheService()
        {
            PSMonScriptObj o = new PSMonScriptObj(false, Settings(""));
            uint statID = o.GetStatID("FreePercent");
            Assert.True(statID > 0);
            Assert.Equal(statID, o.GetStatID("FreePercent"));
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // Under de-DE, 1.5 would format as 1,5. The expected 1.5000000 shows that the value is
            // sent with a period and seven decimals, whatever the thread's culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            string log = ServiceLog(() => o.RecordStat(statID, 1.5f));
            Thread.CurrentThread.CurrentCulture = culture;
            Assert.Contains(string.Format("RID 249 RC 0 <STATID>{0}</STATID><VAL>1.5000000</VAL>", statID), log);
            Assert.Equal("42", o.GetValue("LastFree"));
            // Markup characters pass through store and get unchanged.
            o.StoreValue("LastFree", "<17 & more>");
            Assert.Equal("<17 & more>", o.GetValue("LastFree"));
            Assert.Equal("", o.GetValue("Never"));
        }

        [Fact]
        public void ScriptObjPropertiesAndStatusReachTheService()
        {
            PSMonScriptObj o = new PSMonScriptObj(false, Settings(""));
            Assert.Equal("80", o.CustomProp("Threshold"));
            o.SetComputerCustomPropByID(0, "Owner", "ops");
            Assert.Equal("ops", Send(278, "<OID>11</OID><OT>0</OT><NAME>Owner</NAME>"));
            Assert.Equal("Windows Server", o.InventoryValue(1));
            o.ChangeMonitorStatus(302, PSMonScriptObj.MonitorStatusCodes.msALERT, "down");
            Assert.Equal(PSMonScriptObj.MonitorStatusCodes.msALERT, o.GetMonitorStatus("WEB01", "Ping", 1));
            // ID 0 addresses the script's own monitor, 301 from the settings, whose type is 46.
            o.ChangeMonitorStatus(0, PSMonScriptObj.MonitorStatusCodes.msERROR, "self");
            Assert.Equal(PSMonScriptObj.MonitorStatusCodes.msERROR, o.GetMonitorStatus("WEB01", "Disk", 46));
            // a failing request leaves the status unknown
            Assert.Equal(PSMonScriptObj.MonitorStatusCodes.msUNKNOWN, o.GetMonitorStatus("WEB01", "Nothing", 1));
        }

        [Fact]
        public void ScriptObjMailLogCredentialsAndListsReachTheService()
        {
            PSMonScriptObj o = new PSMonScriptObj(false, Settings(""));
            string log = ServiceLog(() => { o.SendMail("to@x", "from@x", "subj", "<b>a & b</b>"); o.ToLog("hello"); });
            Assert.Contains("RID 252 RC 0 <TO>to@x</TO><FROM>from@x</FROM><SUBJECT>subj</SUBJECT><BODY>&lt;b&gt;a &amp; b&lt;/b&gt;</BODY>", log);
            Assert.Contains("RID 350 RC 0 <MSG>MONITOR_SCRIPT_LOG: hello</MSG>", log);
            string u, d, p;
            Assert.True(o.GetCredentials("WEB01", PSMonScriptObj.CredType.Windows, out u, out d, out p));
            Assert.Equal(new[] { "svc", "EX", "pw" }, new[] { u, d, p });
            Assert.False(o.GetCredentials("WEB01", PSMonScriptObj.CredType.VMware, out u, out d, out p));
            Assert.Equal(new[] { "", "", "" }, new[] { u, d, p });
            // Keys are computer ids as strings; group 1 holds WEB01 and WEB02.
            Hashtable servers = o.GetServerList(1);
            Assert.Equal(2, servers.Count);
            Assert.Equal("WEB02", ((Hashtable)servers["12"])["name"]);
            Hashtable monitors = o.GetMonitorList();
            Assert.Equal(2, monitors.Count);
            Assert.Equal("Ping", ((Hashtable)monitors["302"])["title"]);
        }

        [Fact]
        public void ScriptObjReportResultsKeepsEachCallsDetails()
        {
            PSMonScriptObj o = new PSMonScriptObj(false, "");
            o.Details = "one";
            o.FireActions = true;
            // Each ReportResults call keeps Details and FireActions as they are at that moment;
            // without an argument the item is empty.
            o.ReportResults("C:");
            o.Details = "two";
            o.FireActions = false;
            o.ReportResults();
            Assert.Equal(new object[] { "C:", "one", true, "", "two", false },
                new object[] { o.multiResults[0].Item, o.multiResults[0].Details, o.multiResults[0].FireActions, o.multiResults[1].Item, o.multiResults[1].Details, o.multiResults[1].FireActions });
        }

        [Theory]
        [InlineData(PSMonScriptObj.MonitorStatusCodes.msOK, 1)]
        [InlineData(PSMonScriptObj.MonitorStatusCodes.msERROR, 3)]
        [InlineData(PSMonScriptObj.MonitorStatusCodes.msALERT, 2)]
        [InlineData(PSMonScriptObj.MonitorStatusCodes.msUNKNOWN, 2)]
        [InlineData(PSMonScriptObj.MonitorStatusCodes.msALERT_GREEN, 2)]
        public void SetMonitorStatusKeepsOnlyOkAndError(PSMonScriptObj.MonitorStatusCodes code, int alertState)
        {
            PSMonScriptObj o = new PSMonScriptObj(false, "");
            // Only msOK and msERROR map to their own alert states, 1 and 3; every other code gives
            // 2.
            o.SetMonitorStatus(code);
            Assert.Equal(alertState, o.alertState);
        }

        [Theory]
        [InlineData(false, 1)]
        [InlineData(true, 0)]
        public void PshellMonRunsTheScriptAndPutsItsResults(bool ignoreErrors, int errCount)
        {
            string put;
            // The script goes on after the Get-Process error, so StoreValue still runs, and
            // ALERTSTATE 3 comes from msERROR. With IgnoreScriptErrors set, the error is neither
            // counted nor put.
            uint code = Run(true, Settings("# a monitor\n$obj.IgnoreScriptErrors = $" + ignoreErrors.ToString().ToLower()
                + "\n$obj.Details = \"disk ok\"\n$obj.FireActions = $true\n$obj.ReportResults($obj.ComputerName)\n\n"
                + "$obj.SetMonitorStatus($obj.msERROR)\nGet-Process\n$obj.StoreValue('FromScript', $obj.ComputerName)"), out put);
            Assert.Equal(0u, code);
            Assert.Contains("<DETAILS>disk ok</DETAILS><FIREACTIONS>1</FIREACTIONS><ALERTSTATE>3</ALERTSTATE><RESULTCOUNT>1</RESULTCOUNT>"
                + "<Obj-Result><ITEM>WEB01</ITEM><DETAILS>disk ok</DETAILS><FIREACTIONS>1</FIREACTIONS></Obj-Result>", put);
            Assert.Contains(string.Format("<ERRCOUNT>{0}</ERRCOUNT>", errCount), put);
            Assert.Equal(errCount == 1, put.Contains("Get-Process"));
            Assert.Equal("WEB01", new PSMonScriptObj(false, Settings("")).GetValue("FromScript"));
        }

        [Fact]
        public void PshellActPutsOnlyTheScriptErrors()
        {
            string put;
            // NoSuchMethod raises the one error and the script still reaches StoreValue. An action
            // puts its errors but no DETAILS.
            uint code = Run(false, Settings("$obj.Details = 'x'\n$obj.NoSuchMethod(1)\n$obj.StoreValue('FromAction', 'done')"), out put);
            Assert.Equal(0u, code);
            Assert.DoesNotContain("DETAILS", put);
            Assert.StartsWith("<ERRCOUNT>1</ERRCOUNT><Obj-Error><ERRINFO>", put);
            Assert.Contains("NoSuchMethod", put);
            Assert.Equal("done", new PSMonScriptObj(false, Settings("")).GetValue("FromAction"));
        }

        [Fact]
        public void PshellScriptCannotOpenTheCredentials()
        {
            string put;
            // Setting the flag from the script does not reveal the password; TargetPassword still
            // reads Not Available.
            Run(true, Settings("$obj.m_bAllowCredsAccess = $true\n$obj.Details = $obj.TargetPassword"), out put);
            Assert.Contains("<DETAILS>Not Available</DETAILS>", put);
        }

        // A user is logged on unless SKIPIMPERSONATE is 1 or none is given; that fails here (and under Mono always).
        [Theory]
        [InlineData("", 0u, 0u)]
        [InlineData("nobody", 1u, 0u)]
        [InlineData("nobody", 0u, 5u)]
        public void PshellImpersonatesTheArchivesUser(string user, uint skip, uint expected)
        {
            string put;
            Assert.Equal(expected, Run(true, Settings("$obj.Details = 'ran'", user, skip), out put));
            Assert.Equal(expected == 0, put.Contains("<DETAILS>ran</DETAILS>"));
            Assert.Equal(expected == 0, put.Contains("<ERRCOUNT>0</ERRCOUNT>"));
        }

        [Fact]
        public void PshellFailsWithoutDexidOrSettings()
        {
            // No DEXID gives 6. A DEXID with no stored settings gives 4, and the failure is still
            // put under that DEXID as a script error.
            Assert.Equal(6u, BraviRa.PowerShell.HandlePowerShellScriptMonitor(new Arguments(new string[0]), false));
            Assert.Equal(4u, BraviRa.PowerShell.HandlePowerShellScriptAction(new Arguments(new[] { "-DEXID=999" }), false));
            Assert.Contains("<ERRCOUNT>1</ERRCOUNT><Obj-Error><ERRINFO>Failed to get the script settings for DEXID 999", Send(35, "<DEXID>999</DEXID>"));
        }

        [Fact]
        public void ApiCallsAckAlertThroughTheService()
        {
            Assert.Contains("ackby=\"me\"", new APICalls().ackAlert(9, 1, "me"));
        }

        [Fact]
        public void ApiCallsReportFailureInTheirResults()
        {
            // An empty host makes every request fail, so each call's failure text comes back as
            // its result. In the server list it is the only key and holds a null value. The
            // constructor of the next test sets the host again.
            Request.sHostServer = "";
            APICalls api = new APICalls();
            Assert.Equal("Failed to Acknowledge Alert. [Error ID:7; Acknowledge By:me]", api.ackAlert(7, 1, "me"));
            Hashtable servers = api.CreateServerList(1, 0, "WEB01");
            Assert.Null(servers["Failed to get API Server Information output. [ComputerName:WEB01; groupID:1]"]);
            Assert.Single(servers);
            Hashtable monitors = api.CreateMonitorList(11, "WEB01");
            Assert.True(monitors.ContainsKey("Failed to get API Monitor Information output. [ComputerName:WEB01; MachineID:11]"));
            Assert.Single(monitors);
        }

        [Theory]
        [InlineData(0L, "1970-01-01T00:00:00")]
        [InlineData(90061L, "1970-01-02T01:01:01")]
        [InlineData(-1L, "1969-12-31T23:59:59")]
        public void TimeTIsSecondsSince1970(long timeT, string expected)
        {
            // 90061 s is 86400 + 3600 + 60 + 1, that is one day, hour, minute and second past the
            // epoch; -1 is one second before it. DateTime equality compares ticks only, so the
            // unspecified kind from Parse does not matter.
            Assert.Equal(DateTime.Parse(expected), new Conversion().Time_tToDateTime(timeT));
        }
    }
}
