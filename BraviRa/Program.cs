/*
 * Runs as a helper process for a parent that supplies fifteen positional arguments, a named
 * shared-memory view and three named events. The main loop waits for a request and reads a UTF-16
 * command from offset 0 of the view. It either answers a RETCODE poll from m_returnValues, or
 * reserves a random key, queues the command to ProcessReq on the thread pool and writes the key
 * back, then sets the response event. ProcessReq dispatches to a handler and stores its result
 * under that key for later polls. Timers and the parent's exit end the process through
 * StartShutdown, and ESX connections are reused through m_esxHostMap.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Windows.Forms;
using System.Threading;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using PA_Native;
using ReqRespDNClient;
using ChartsDN;
using VMWareClient;
using System.Timers;
using CommandLine.Utility;
using NAudio.Wave;

namespace BraviRa
{
    //one queued command and the key its return code is kept under
    class CallParam
    {
        /// <summary>
        /// The full command text as read from shared memory, in the form NAME|arguments, which
        /// ProcessReq splits at the first '|'.
        /// </summary>
        public string cmd;
        /// <summary>
        /// Key in m_returnValues under which ProcessReq stores this command's result. Main reserved
        /// it before queuing, and it was nonzero and unused at that moment.
        /// </summary>
        public uint returnCodeKey;
    }

    /// <summary>
    /// Holds the helper's entry point, its shared state and one handler per command. Every member
    /// that serves requests is static.
    /// </summary>
    public class Program
    {
        #region constants
        /// <summary>
        /// Request IDs passed as the first argument to ReqRespDNClient.Request.SendRequest.
        /// </summary>
        const Int32 RID_PING_HOST = 6;
        const Int32 RID_CLIENT_LOGIN = 30;
        const Int32 RID_SECURE_PING_HOST = 32;
        const Int32 RID_DATA_EXCHANGE_PUT = 34;
        const Int32 RID_DATA_EXCHANGE_GET = 35;
        const Int32 RID_GET_LONG_RUNNING_TXN_RESULT = 40;
        const Int32 RID_GET_MONITOR_STATUS = 202;
        const Int32 RID_SEND_DEVICE_PROPS = 232;
        const Int32 RID_PS_GETSTATID = 248;
        const Int32 RID_PS_RECORDSTAT = 249;
        const Int32 RID_PS_GETSCRIPTDATA = 250;
        const Int32 RID_PS_STORESCRIPTDATA = 251;
        const Int32 RID_SEND_EMAIL = 252;
        const Int32 RID_GET_CUSTOM_PROP = 278;
        const Int32 RID_SIMPLE_GET_PROP_FOR_SERVER = 318;
        const Int32 RID_SET_CUSTOM_PROP = 325;
        const Int32 RID_TO_LOG = 350;
        const Int32 RID_RUN_ACTION = 383;
        const Int32 RID_SET_MONITOR_STATUS = 412;

        /// <summary>
        /// Base for the helper's own error codes. HELPER_E_EXCEPTION, one above it, is what
        /// ProcessReq stores when a handler throws, so a RETCODE poll can tell an exception apart
        /// from a handler's own return value.
        /// </summary>
        const UInt32 HELPER_E_BASE = 0xF0F05123;
        const UInt32 HELPER_E_EXCEPTION = HELPER_E_BASE + 1;

        #endregion

        /// <summary>
        /// Returns true for any arguments. Main decides debug logging from the ninth positional
        /// argument instead, which sets bDebugging.
        /// </summary>
        private static bool Debugging(ref Arguments CommandLine)
        {
            return true;
        }

        public Program()
        {
        }

        #region private
        /// <summary>
        /// Shared-memory object opened by name in Main. m_dataStream is the view onto it through
        /// which commands come in and keys or return codes go out, always starting at offset 0.
        /// </summary>
        private static MMF.MemoryMappedFile m_mmf = new MMF.MemoryMappedFile();
        public static MMF.MapViewStream m_dataStream = null;

        /// <summary>
        /// Cleared by StartShutdown. While it is false, the main loop refuses new non-RETCODE work
        /// and leaves once no requests are running and it has been idle for two passes.
        /// </summary>
        static private bool bKeepRunning = true;
        /// <summary>
        /// Named event that StartShutdown and the end of Main set to tell the other side this
        /// helper is stopping. It is set to null afterwards, so whichever runs first is the only
        /// one that signals it.
        /// </summary>
        static private System.Threading.EventWaitHandle shuttingDownNotification = null;
        /// <summary>
        /// Number of queued commands not yet finished. Main increments it before queuing and
        /// ProcessReq decrements it at its end, both through Interlocked. Main keeps looping while
        /// it is above zero.
        /// </summary>
        static int inProgressRequests = 0;
        /// <summary>
        /// Nothing in this class assigns it, so the startup log shows it as FFFFFFFF, the
        /// hexadecimal form of -1.
        /// </summary>
        static int coInitSecurityRetVal = -1;
        /// <summary>
        /// Maps a reserved return-code key to the result of its command, with UInt32.MaxValue
        /// marking a command still running. Every access is inside a lock on this dictionary,
        /// because the main loop and the pool threads share it. Nothing here removes entries.
        /// </summary>
        static Dictionary<uint, uint> m_returnValues = new Dictionary<uint, uint>();
        /// <summary>
        /// Open ESX connections keyed by the CID argument, accessed only under a lock on the map. A
        /// handler removes its entry while it uses the connection, so two requests never hold the
        /// same one. It puts the connection back afterwards if it is younger than five minutes and
        /// the slot is still free.
        /// </summary>
        static Dictionary<uint, VMWareHost> m_esxHostMap = new Dictionary<uint, VMWareHost>();
        /// <summary>
        /// Set when the ninth argument is "D". It turns on recording of the full command line and
        /// is passed to the PowerShell handlers.
        /// </summary>
        static bool bDebugging = false;
        #endregion

        #region Timers and Exit processing

        //Timer for 'keeping alive' the login
        private static void sessionKeepAlive_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Runs every two minutes from the sessionKeepAlive timer. It sends a secure ping and
            // ignores both the result and the reply, so the request itself is its only effect.
            ReqRespDNClient.Request rdhttp = new ReqRespDNClient.Request();
            string reqOut = "";
            ReqRespDNClient.Request.rrCode status = ReqRespDNClient.Request.rrCode.S_SUCCESS;

            rdhttp.SendRequest(RID_SECURE_PING_HOST, "", ref reqOut, ref status, true, "sessionKeepAlive_Elapsed");
        }

        /// <summary>
        /// Fires after fifteen minutes and starts a graceful shutdown. The main loop stops taking
        /// new commands but lets the ones already running finish.
        /// </summary>
        private static void opTimeout_Elapsed(object sender, ElapsedEventArgs e)
        {
            //it is taking too long!  time to go
            StartShutdown(false);

            // The message is recorded on a new thread, so the timer callback does not wait for it.
            ThreadStart tstTimeout = delegate
            {
                ReqRespDNClient.Request.RecordErrMsg("PAHelper", "Timed out -- trying to shut down");
            };
            new Thread(tstTimeout).Start();
        }
        /// <summary>
        /// Fires after piTotalMinutesBeforeExit minutes, 30 by default. The log thread is started
        /// first because StartShutdown(true) ends the process about five seconds later, which
        /// leaves that thread time to write.
        /// </summary>
        private static void forceShutdownTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            //it is taking too long!  time to go
            ThreadStart tstTimeout = delegate
            {
                ReqRespDNClient.Request.RecordErrMsgFinal("PAHelper", "Final time out -- forcing shut down");
            };
            new Thread(tstTimeout).Start();

            StartShutdown(true);
        }

        /// <summary>
        /// Raised when the parent process exits, which works only because Main set
        /// EnableRaisingEvents. The helper then ends after about five seconds, whatever is still
        /// running.
        /// </summary>
        private static void parentProcess_Exited(object sender, EventArgs e)
        {
            ThreadStart tstTimeout = delegate
            {
                ReqRespDNClient.Request.RecordErrMsg("PAHelper", "Parent shutdown -- shutting down NOW");
            };
            new Thread(tstTimeout).Start();

            StartShutdown(true);
        }

        /// <summary>
        /// Signals the shutdown event and clears bKeepRunning so the main loop winds down. With
        /// bImmediateShutdown it then waits five seconds and ends the process with exit code 1.
        /// Without it the call returns, and Main ends by itself once its loop exits.
        /// </summary>
        private static void StartShutdown(bool bImmediateShutdown)
        {
            if (shuttingDownNotification != null)
            {
                shuttingDownNotification.Set();
            }
            // Nulling the handle means a second call, or the end of Main, does not set the event
            // again.
            shuttingDownNotification = null;
            bKeepRunning = false;
            if (bImmediateShutdown) //happens if parent exits
            {
                //give it a few seconds to wrap things up
                Thread.Sleep(5000);
                //then force immediate shut down
                Environment.Exit(1);
            }
        }
        #endregion
        /// <summary>
        /// Records the name and type of the current thread's principal, with placeholder text where
        /// a part is null. For example, a Windows principal is recorded as its account name
        /// followed by " [WindowsPrincipal]". Main calls it once at startup and ProcessReq calls it
        /// at the start of every pool request.
        /// </summary>
        public static void LogThreadPrincipal()
        {
            System.Security.Principal.IPrincipal currentPrincipal = System.Threading.Thread.CurrentPrincipal;
            if (currentPrincipal != null)
            {
                string curPrincipalInfo = "";
                if (currentPrincipal.Identity != null)
                {
                    if (currentPrincipal.Identity.Name != null)
                    {
                        curPrincipalInfo = currentPrincipal.Identity.Name;
                    }
                    else
                    {
                        curPrincipalInfo = "Identity.Name is null";
                    }
                }
                else
                {
                    curPrincipalInfo = "Identity is null";
                }

                //log other info about current principal.
                if (currentPrincipal.GetType() != null)
                {
                    if (currentPrincipal.GetType().Name != null)
                    {
                        curPrincipalInfo += string.Format(" [{0}]", currentPrincipal.GetType().Name);
                    }
                    else
                    {
                        curPrincipalInfo += " [type.Name is null]";
                    }
                }
                else
                {
                    curPrincipalInfo += " [type is null]";
                }

                ReqRespDNClient.Request.RecordErrMsg("Helper", string.Format("Thread Principal: {0}", curPrincipalInfo));
            }
            else
            {
                ReqRespDNClient.Request.RecordErrMsg("Helper", string.Format("Thread Principal: null"));
            }
        }
        /// <summary>
        /// The order of startup matters. Security and HTTP settings come first, then the arguments,
        /// timers, shared memory, events and an initial ping. Only after these does the GO message
        /// tell the parent the helper is ready, and the request loop starts.
        /// </summary>
        static void Main(string[] args)
        {
            // Sets the principal that new threads in this domain start with and makes principals
            // Windows-based, so pool threads report the process's Windows identity as
            // Thread.CurrentPrincipal.
            AppDomain.CurrentDomain.SetThreadPrincipal(new System.Security.Principal.WindowsPrincipal(System.Security.Principal.WindowsIdentity.GetCurrent()));
            AppDomain.CurrentDomain.SetPrincipalPolicy(System.Security.Principal.PrincipalPolicy.WindowsPrincipal);

            // startTime feeds the TS, EEH, SPM and PCL markers in sLogMessage. Each records only
            // the Seconds component of the elapsed time, so a delay of 1.5 s shows as 1.
            DateTime startTime = DateTime.Now;
            String sLogMessage = "Helper: ";
            sLogMessage += String.Format("Running on CLR {0}, ", System.Environment.Version.ToString());
            sLogMessage += String.Format("CoInitSec: {0}, ", coInitSecurityRetVal.ToString("X"));
            sLogMessage += String.Format("TS:{0}, ", (DateTime.Now - startTime).Seconds);
            //log current user (identity) which is executing code.
            WindowsIdentity p = WindowsIdentity.GetCurrent();
            sLogMessage += String.Format("running as {0}, ", p.Name);            

            ReqRespDNClient.Request.EnableExceptionHandling();
            sLogMessage += String.Format("EEH:{0}, ", (DateTime.Now - startTime).Seconds);

            // A value of -1 means idle service points are never expired. Turning off
            // Expect100Continue sends request bodies without waiting for a 100 reply, and
            // disabling Nagle sends small writes at once.
            ServicePointManager.MaxServicePointIdleTime = -1;
            //This is REQUIRED to talk to nodes with homegrown certificates
            ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(ReqRespDNClient.Request.ValidateServerCertificate);
            ServicePointManager.Expect100Continue = false;
            ServicePointManager.UseNagleAlgorithm = false;

            sLogMessage += String.Format("SPM:{0} ", (DateTime.Now - startTime).Seconds);
            Trace.WriteLine(sLogMessage);

            // Positional arguments are read from OrigArgs by index, so the parent must pass at
            // least fifteen of them in this order. A missing one throws and ends startup.
            Arguments CommandLine = new Arguments(args);
            ReqRespDNClient.Request.sHostServer = "";
            // RUN-CHECK only shows that the process can start. It displays the startup log in a
            // message box and returns before any argument is read by index.
            if (CommandLine.Contains("RUN-CHECK"))
            {
                ReqRespDNClient.Request.sHostServer = "testing";
                MessageBox.Show(String.Format("Started successfully.\r\n\r\nLog: {0}", sLogMessage), "Start Test");
                return;
            }
            ReqRespDNClient.Request.sHostServer = CommandLine.OrigArgs[0];
            // The port, sizes, counts and process ID go through Convert, which throws on text that
            // is not a number. Only the maximum log size uses TryParse.
            ReqRespDNClient.Request.sPort = Convert.ToUInt16(CommandLine.OrigArgs[1]);
            // piIPCThreshold is the size in bytes of the shared view, and every command read takes
            // exactly this many bytes.
            UInt32 piIPCThreshold = Convert.ToUInt32(CommandLine.OrigArgs[2]);
            string pMMFName = CommandLine.OrigArgs[3];
            string pRequestEventName = CommandLine.OrigArgs[4];
            string pResponseEventName = CommandLine.OrigArgs[5];
            string pShuttingDownEventName = CommandLine.OrigArgs[6];
            Int32 piParentProcessID = Convert.ToInt32(CommandLine.OrigArgs[7]);
            if (CommandLine.OrigArgs[8] == "D") { bDebugging = true; }
            ReqRespDNClient.Request.sLogFilePath = CommandLine.OrigArgs[9];
            // A value that fails to parse leaves 0, which the next check replaces with 20,000,000.
            Int32.TryParse(CommandLine.OrigArgs[10], out ReqRespDNClient.Request.sMaxLogFileSize);
            if (ReqRespDNClient.Request.sMaxLogFileSize == 0)
            {
                ReqRespDNClient.Request.sMaxLogFileSize = 20000000;
            }
            UInt32 piMaxThreadPoolThreads = Convert.ToUInt32(CommandLine.OrigArgs[11]);
            UInt32 piTotalMinutesBeforeExit = Convert.ToUInt32(CommandLine.OrigArgs[12]);
            ReqRespDNClient.Request.sAlternateAPIHostServer = CommandLine.OrigArgs[13];
            ReqRespDNClient.Request.sAlternateAPIHostPort = Convert.ToUInt16(CommandLine.OrigArgs[14]);

            LogThreadPrincipal();

            // With debugging on, the whole command line is recorded, space-separated, before the
            // timers start.
            if (bDebugging)
            {
                string m1 = "";
                for (int i = 0; i < CommandLine.OrigArgs.Length; i++)
                {
                    m1 += String.Format("{0} ", CommandLine.OrigArgs[i]);
                }
                ReqRespDNClient.Request.RecordErrMsg("Helper", String.Format("DEBUG: Helper Cmd: {0}", m1));
            }

            // Zero means the default: 20 pool threads and 30 minutes. The same limit is applied to
            // worker and completion-port threads, so it bounds how many commands run at once.
            if (piMaxThreadPoolThreads == 0) { piMaxThreadPoolThreads = 20; }
            if (piTotalMinutesBeforeExit == 0) { piTotalMinutesBeforeExit = 30; }
            ThreadPool.SetMaxThreads((Int32)piMaxThreadPoolThreads, (Int32)piMaxThreadPoolThreads);
            sLogMessage += String.Format("maxT:{0} kTM:{1} ", piMaxThreadPoolThreads, piTotalMinutesBeforeExit);
            
            //Setup a timer that starts a shutdown after fifteen minutes -- to prevent rogue processes.
            System.Timers.Timer opTimer = new System.Timers.Timer(900000);//15 minutes
            // opTimer starts a graceful stop after 900,000 ms, which is fifteen minutes.
            // forceShutdownTimer ends the process after the configured minutes, so with the
            // defaults the helper stops taking work at 15 minutes and is ended at 30. A
            // System.Timers.Timer repeats by default.
            opTimer.Elapsed += new System.Timers.ElapsedEventHandler(opTimeout_Elapsed);
            opTimer.Start();

            // Converts minutes to milliseconds in UInt32: 30 gives 30 × 60 × 1000 = 1,800,000.
            System.Timers.Timer forceShutdownTimer = new System.Timers.Timer(piTotalMinutesBeforeExit * 60 * 1000);//run X minutes before stopping
            forceShutdownTimer.Elapsed += new System.Timers.ElapsedEventHandler(forceShutdownTimer_Elapsed);
            forceShutdownTimer.Start();

            //create a timer to send a keep-alive request periodically
            System.Timers.Timer sessionKeepAlive = new System.Timers.Timer(120000);//Every 2 minutes issue keep-alive
            sessionKeepAlive.Elapsed += new System.Timers.ElapsedEventHandler(sessionKeepAlive_Elapsed);
            sessionKeepAlive.Start();

            sLogMessage += String.Format("PCL:{0} ", (DateTime.Now - startTime).Seconds);
            ReqRespDNClient.Request.RecordErrMsg("Helper", String.Format("Helper starting up - {0}, ver={1}, log={2}", pRequestEventName, System.Reflection.Assembly.GetExecutingAssembly().GetName().Version, sLogMessage));

            // The OS version, the installed .NET versions and the SChannel client protocols are
            // recorded once at startup.
            OperatingSystem os = Environment.OSVersion;
            ReqRespDNClient.Request.RecordErrMsg("Helper", String.Format("OS: {0}", os.VersionString));
            ReqRespDNClient.Request.RecordErrMsg("Helper", String.Format("Installed .NET versions: "));
            foreach(var netVer in ReqRespDNClient.Request.GetInstalledDotNetVersions()){
                ReqRespDNClient.Request.RecordErrMsg("Helper", netVer);
            }
            ReqRespDNClient.Request.RecordErrMsg("Helper", String.Format("SChannel (client) supported protocols: "));
            foreach (var protocol in ReqRespDNClient.Request.GetSChannelSupportedProtocols())
            {
                ReqRespDNClient.Request.RecordErrMsg("Helper", protocol);
            }

            //open MMF
            m_mmf.Open(pMMFName);
            // Maps piIPCThreshold bytes from offset 0 with full access. Every read and write below
            // relies on the view being at least that large.
            m_dataStream = m_mmf.MapView(MMF.MapAccess.FileMapAllAccess, 0, piIPCThreshold);

            // The names come from the parent. requestEvent starts unsignalled and is set when a
            // command is waiting. responseEvent starts signalled and is set after each reply is
            // written. Both are auto-reset, so each Set releases one waiter.
            EventWaitHandle requestEvent = new EventWaitHandle(false, EventResetMode.AutoReset, pRequestEventName);
            EventWaitHandle responseEvent = new EventWaitHandle(true, EventResetMode.AutoReset, pResponseEventName);
            shuttingDownNotification = new EventWaitHandle(false, EventResetMode.AutoReset, pShuttingDownEventName);

            //get notified if the parent process dies.
            Process parentProcess = Process.GetProcessById(piParentProcessID);
            // If no process has the parent's ID, GetProcessById throws and startup stops. Exited
            // is raised only because EnableRaisingEvents is set before the handler is attached.
            parentProcess.EnableRaisingEvents = true;
            parentProcess.Exited += new EventHandler(parentProcess_Exited);

            ReqRespDNClient.Request RDHTTP = new ReqRespDNClient.Request();
            string strOut = "";
            ReqRespDNClient.Request.rrCode statusOut = ReqRespDNClient.Request.rrCode.S_SUCCESS;
            // The initial ping is tried twice. A failure is only recorded, and the helper carries
            // on.
            bool ok = RDHTTP.SendRequest(RID_PING_HOST, "", ref strOut, ref statusOut, false, "HelperStartup");
            if (ok == false) { ok = RDHTTP.SendRequest(RID_PING_HOST, "", ref strOut, ref statusOut, false, "HelperStartup"); }
            if (ok == false)
            {
                ReqRespDNClient.Request.RecordErrMsg("Helper", "Failed to send initial ping");
            }
            else
            {
                ReqRespDNClient.Request.RecordErrMsg("Helper", "Initial ping succeeded");
            }

            // The ready message is UTF-16 with two trailing NUL characters. For process 4321 it is
            // "GO 4321" plus two NULs, nine characters or 18 bytes, written at offset 0.
            string paReady = String.Format("GO {0}{1}", Process.GetCurrentProcess().Id, "\0\0");
            byte[] pBytesReady = System.Text.Encoding.Unicode.GetBytes(paReady);
            m_dataStream.Seek(0, System.IO.SeekOrigin.Begin);
            m_dataStream.Write(pBytesReady, 0, pBytesReady.Length);
            m_dataStream.Flush();
            ReqRespDNClient.Request.RecordErrMsg("Helper", String.Format("Helper wrote: GO {0}", Process.GetCurrentProcess().Id));

            // The process runs below normal priority from here on, once startup is finished.
            Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.BelowNormal;

            string tempStatusMsg = "";
            int iExitWithoutFindingGOCounter = 0;
            // The loop runs while the helper is live, while queued work remains, or until two
            // passes in a row see no request. Each pass waits up to five seconds. After shutdown
            // with nothing running, pass one raises the counter to 1 and pass two to 2, then the
            // test fails. The helper therefore leaves about ten seconds after the last request.
            // Any request, or any command still running, resets the counter.
            while (bKeepRunning || inProgressRequests > 0 || iExitWithoutFindingGOCounter < 2)
            {
                if (inProgressRequests == 0)
                {
                    iExitWithoutFindingGOCounter++;
                }
                else
                {
                    iExitWithoutFindingGOCounter = 0;
                }
                if (requestEvent.WaitOne(new TimeSpan(0, 0, 5), false))
                {
                    iExitWithoutFindingGOCounter = 0;
                    tempStatusMsg = "";
                    DateTime dtReadStart = DateTime.Now;
                    // Reads the whole view, not just the command. The bytes are decoded as UTF-16
                    // and trailing NULs are trimmed, so the command ends at its last non-NUL
                    // character.
                    m_dataStream.Seek(0, System.IO.SeekOrigin.Begin);
                    byte[] cmdBytes = new byte[piIPCThreshold];
                    m_dataStream.Read(cmdBytes, 0, (int)piIPCThreshold);//response always = threshold size
                    string cmd = System.Text.Encoding.Unicode.GetString(cmdBytes);
                    cmd = cmd.TrimEnd('\0');
                    tempStatusMsg += "Read:" + (DateTime.Now.Subtract(dtReadStart)).TotalMilliseconds + "ms ";

                    // UInt32.MaxValue is written back if a RETCODE poll carries no '|' part.
                    uint returnCodeKey = UInt32.MaxValue;
                    // A RETCODE poll is answered inline, not queued. Example: "RETCODE 1234 |5678"
                    // splits on spaces to give PID 1234 and on '|' to give key 5678, and the value
                    // stored for 5678 is written back.
                    if (cmd.Length > 7 && cmd.Substring(0, 7) == "RETCODE")//RETCODE request needs a quick response
                    {
                        int requestingPID = Convert.ToInt32(cmd.Split(' ')[1]);
                        // A poll for another process's PID is handed on by setting the auto-reset
                        // request event again, so another process waiting on the same named event
                        // can take it. The sleep keeps this helper from taking it back at once. No
                        // reply is written.
                        if (requestingPID != Process.GetCurrentProcess().Id)
                        {
                            //its for somebody else...
                            ReqRespDNClient.Request.RecordErrMsg("Helper", String.Format("Skipping RETCODE request for PID {0}", requestingPID));
                            requestEvent.Set();
                            Thread.Sleep(1000); //pause to allow other thread to get it back
                            continue;
                        }
                        string[] cmdParts = cmd.Split('|');
                        if (cmdParts.Length > 1)
                        {
                            // Returns the stored code for the key: UInt32.MaxValue while the
                            // command still runs, its result once done, or 4294967294
                            // (UInt32.MaxValue - 1) for a key never reserved.
                            uint returnValue = Convert.ToUInt32(cmdParts[1]);
                            lock (m_returnValues)
                            {
                                if (m_returnValues.ContainsKey(returnValue))
                                {
                                    returnCodeKey = m_returnValues[returnValue];
                                }
                                else
                                {
                                    returnCodeKey = 4294967294;
                                }
                            }
                        }
                        tempStatusMsg += "GetRetCode:" + (DateTime.Now.Subtract(dtReadStart)).TotalMilliseconds + "ms ";
                    }
                    else
                    {
                        // During shutdown, new commands are passed on the same way as polls meant
                        // for another process.
                        if (!bKeepRunning)
                        {
                            //no new work after we're shutting down
                            requestEvent.Set();
                            Thread.Sleep(1000); //pause to allow other thread to get it back
                            continue;
                        }
                        //find one not in use
                        while (true)
                        {
                            // Draws random keys until one is nonzero and not already present, then
                            // reserves it under the lock with UInt32.MaxValue. A poll that arrives
                            // before ProcessReq finishes therefore sees the command as still
                            // running. Random.Next never returns a negative value, so a key lies
                            // between 1 and 2,147,483,646 and can never equal either marker value.
                            returnCodeKey = 0;
                            while (returnCodeKey == 0)
                            {
                                returnCodeKey = (uint)(new Random()).Next();
                            }
                            lock (m_returnValues)
                            {
                                if (!m_returnValues.ContainsKey(returnCodeKey))
                                {
                                    m_returnValues[returnCodeKey] = UInt32.MaxValue;
                                    break;
                                }
                            }
                        }
                        tempStatusMsg += "SetRetCode:" + (DateTime.Now.Subtract(dtReadStart)).TotalMilliseconds + "ms ";
                        //queue up a not-RETCODE request
                        Interlocked.Increment(ref inProgressRequests);
                        CallParam cp = new CallParam();
                        cp.cmd = cmd;
                        cp.returnCodeKey = returnCodeKey;
                        ThreadPool.QueueUserWorkItem(new WaitCallback(ProcessReq), cp);
                        tempStatusMsg += "Queue:" + (DateTime.Now.Subtract(dtReadStart)).TotalMilliseconds + "ms ";
                    }

                    // The reply is always 4 bytes at offset 0, in the machine's byte order: either
                    // the new key or the polled return code. It is written and flushed before
                    // responseEvent is set, so the parent reads a complete value.
                    byte[] retBytes = BitConverter.GetBytes(returnCodeKey);
                    m_dataStream.Seek(0, System.IO.SeekOrigin.Begin);
                    m_dataStream.Write(retBytes, 0, 4);
                    m_dataStream.Flush();

                    tempStatusMsg += "Write:" + (DateTime.Now.Subtract(dtReadStart)).TotalMilliseconds + "ms ";
                    responseEvent.Set();

                    // A request whose read-to-reply time exceeds five seconds has its step timings
                    // recorded under "SLOW ".
                    if ((DateTime.Now.Subtract(dtReadStart)).TotalSeconds > 5)//we shouldn't ever be this slow
                    {
                        ReqRespDNClient.Request.RecordErrMsg("SLOW ", tempStatusMsg);
                    }
                }
            }
            // Signals the shutdown event here if StartShutdown has not already done so.
            if (shuttingDownNotification != null)
            {
                shuttingDownNotification.Set();
                shuttingDownNotification = null;
            }
            //all done lets go
            ReqRespDNClient.Request.RecordErrMsg("Helper", String.Format("Helper shutting down -- outstanding requests={0}", inProgressRequests));
        }

        /// <summary>
        /// Runs on a pool thread for one CallParam. It splits the command at the first '|' into a
        /// name and an argument string, breaks the argument string into tokens, calls the matching
        /// handler and stores the result under the reserved key. A command without '|' makes
        /// Substring throw, and the catch turns that into HELPER_E_EXCEPTION.
        /// </summary>
        static void ProcessReq(object stateInfo)
        {
            LogThreadPrincipal();

            string origCommand = "{not set}";
            if (stateInfo != null)
            {
                CallParam cp = ((CallParam)stateInfo);
                try
                {
                    string command = cp.cmd;
                    origCommand = command;

                    int colonIndex = command.IndexOf('|');
                    string[] parts = new string[2];
                    parts[0] = command.Substring(0, colonIndex);
                    parts[1] = command.Substring(colonIndex + 1, command.Length - (colonIndex + 1));

                    //parse parts[1]
                    //--split on SPACEs unless in double quotes
                    List<string> targs = new List<string>();
                    string str = parts[1];
                    int prevIndex = 0;
                    int strIndex = 0;
                    int strLen = str.Length;
                    bool inDoubleQuoteSection = false;
                    // Splits on spaces and tabs outside double quotes, and the quote characters
                    // stay inside the token. Example: /FILE="a b.wav" /DEV=1 gives two tokens,
                    // /FILE="a b.wav" and /DEV=1. Runs of blanks yield no empty tokens, because a
                    // token is added only when it has at least one character.
                    for (; strIndex != strLen; ++strIndex)
                    {
                        char ch = str[strIndex];
                        switch (ch)
                        {
                            case '\t':
                            case ' ':
                                if (inDoubleQuoteSection == false)
                                {
                                    if (strIndex > prevIndex)
                                    {
                                        targs.Add(str.Substring(prevIndex, strIndex - prevIndex));
                                    }
                                    prevIndex = strIndex + 1;
                                }
                                break;
                            case '\"':
                                inDoubleQuoteSection = !inDoubleQuoteSection;
                                break;
                        }
                    }
                    // Adds the last token, which has no blank after it.
                    if (strIndex > prevIndex)
                    {
                        targs.Add(str.Substring(prevIndex, strIndex - prevIndex));
                    }
                    Arguments myCmd = new Arguments(targs.ToArray());

                    ReqRespDNClient.Request.RecordErrMsg("Helper.ProcessReq Start", String.Format("{0}, retKey:{1}", parts[0], cp.returnCodeKey));
                    Stopwatch sw = new Stopwatch();
                    sw.Start();

                    // SETSSID and SETAPISSID call no handler that returns a code, so they leave 0
                    // as their result.
                    uint retCode = 0;
                    switch (parts[0])
                    {
                        case "CHART":
                            retCode = HandleChartRequest(myCmd);
                            break;
                        case "PLAYWAVE1":
                            retCode = HandlePlayWaveRequest(myCmd, 1);
                            break;
                        case "PLAYWAVE2"://native PlaySound
                            retCode = HandlePlayWaveRequest(myCmd, 2);
                            break;
                        case "PLAYWAVE3"://naudio
                            retCode = HandlePlayWaveRequest(myCmd, 3);
                            break;
                        case "ESX":
                            retCode = HandleGetESXInfo(myCmd);
                            break;
                        case "FULLESX":
                            retCode = HandleGetFullESXInfo(myCmd);
                            break;
                        case "PSHELL_MON":
                            retCode = PowerShell.HandlePowerShellScriptMonitor(myCmd, bDebugging);
                            break;
                        case "PSHELL_ACT":
                            retCode = PowerShell.HandlePowerShellScriptAction(myCmd, bDebugging);
                            break;
                        case "SETSSID":
                            ReqRespDNClient.Request.SetSessionID(myCmd["SESSID"]);
                            break;
                        case "SETAPISSID":
                            ReqRespDNClient.Request.SetAPISessionID(myCmd["APISESSID"]);
                            break;
                        default:
                            ReqRespDNClient.Request.RecordErrMsg("PAHelper:ProcessReq", string.Format("Unrecognized command: {0} from string {1}", parts[0], command));
                            // 0xFFFFFFFC is the result stored for an unknown command name.
                            retCode = 0xFFFFFFFC;
                            break;
                    }

                    // Replacing UInt32.MaxValue with the result is what lets a later RETCODE poll
                    // see the command as finished.
                    lock (m_returnValues)
                    {
                        m_returnValues[cp.returnCodeKey] = retCode;
                    }

                    sw.Stop();
                    ReqRespDNClient.Request.RecordErrMsg("Helper.ProcessReq Finished", String.Format("{0}, retKey:{1}, retVal:{2}, time:{3}ms", parts[0], cp.returnCodeKey, retCode, sw.ElapsedMilliseconds));
                }
                catch (Exception e)
                {
                    //Catch any exceptions so that they do not propagate to the hosting CLR, which would cause the CLR/helper to gracefully close.
                    string exceptionMsg = string.Format("req={0}\r\nmsg={1}\r\nstack={2}", origCommand, e.Message, e.StackTrace);
                    // Appends the message of each nested inner exception, so the record shows the
                    // whole chain.
                    while (e.InnerException != null)
                    {
                        e = e.InnerException;
                        exceptionMsg += string.Format("\r\nInner ex: {0}", e.Message);
                    }
                    ReqRespDNClient.Request.RecordErrMsg("Helper.ProcessReq Exception", exceptionMsg);

                    // Stores HELPER_E_EXCEPTION so the poller sees a finished command with that
                    // code, not one still running.
                    lock (m_returnValues)
                    {
                        m_returnValues[cp.returnCodeKey] = HELPER_E_EXCEPTION;
                        if (!exceptionMsg.Contains("!!0[]"))
                        {
                            m_returnValues[cp.returnCodeKey] = HELPER_E_EXCEPTION;
                        }
                    }
                }
            }
            else
            {
                ReqRespDNClient.Request.RecordErrMsg("Helper.ProcessReq", "Got NULL params");
            }

            // Runs on every path, matching the increment Main made before queuing.
            Interlocked.Decrement(ref inProgressRequests);
        }

        /// <summary>
        /// Records msg under caller only when it is non-empty, then always empties it. This lets
        /// the ESX handlers reuse one status string across query steps.
        /// </summary>
        private static void LogAndClear(string caller, ref string msg)
        {
            if (msg.Length != 0)
            {
                ReqRespDNClient.Request.RecordErrMsg(caller, msg);
            }
            msg = "";
        }

        /// <summary>
        /// Handles FULLESX. It gets a connected, logged-in host object for CID, either from the
        /// cache or new, refreshes its data at most every 30 seconds, writes every field into an
        /// XML archive and sends it under DEXID. Return codes are 0 for success, 1 when connect
        /// failed, 2 when login failed, 5 for an exception elsewhere, and 6 whenever DEXID is
        /// empty, which overrides the others.
        /// </summary>
        private static uint HandleGetFullESXInfo(Arguments cmdLine)
        {
            XMLArchive archive = new XMLArchive(default(eXMLArchiveMode));
            string archiveDEXID = "";
            uint returnCode = 0;
            string server = "{not set}";
            string user = "{not set}";
            string tempStatusMessage = "";
            // statusMessage names the current step, and the outer catch appends it to the record
            // so a failure can be located.
            string statusMessage = "";
            try
            {
                statusMessage = "Loading params";
                server = cmdLine["SERVER"];
                archiveDEXID = cmdLine["DEXID"];
                // LOG_PW decides whether the password appears in login records or is replaced by
                // "(not logged)".
                bool doDetailLogging = cmdLine.Contains("LOG_PW");
                ReqRespDNClient.Request.RecordErrMsg(string.Format("HandleGetFullESXInfo - SERVER:{0}", server), "");

                uint esxId = Convert.ToUInt32(cmdLine["CID"]);
                user = cmdLine["USER"];
                string pw = cmdLine["PW"];

                VMWareHost esxHost = null;
                statusMessage = "checking for host";
                // Taking the connection out of the cache makes this request its only user until it
                // is put back.
                lock (m_esxHostMap)
                {
                    if (m_esxHostMap.ContainsKey(esxId))
                    {
                        esxHost = m_esxHostMap[esxId];
                        m_esxHostMap.Remove(esxId);
                        ReqRespDNClient.Request.RecordErrMsg("HandleGetFullESXInfo - using cached connection", "");
                    }
                }
                // A cached connection is probed with a static query. If that throws, it is
                // disconnected and a new one is created.
                if (esxHost != null)
                {
                    try
                    {
                        statusMessage = "before hostObj probe";
                        esxHost.QueryStaticHostInformation(ref tempStatusMessage);
                    }
                    catch (Exception)
                    {
                        ReqRespDNClient.Request.RecordErrMsg("HandleGetFullESXInfo - cached connection not valid - will create new connection", "");
                        esxHost.Disconnect();
                        esxHost = null;
                    }
                }
                // New connection: a failed connect writes ERRID 1 and sets code 1. Login is tried
                // only when USER is non-empty and connect worked. A login failure writes ERRID 2,
                // sets code 2 and drops the host.
                if (esxHost == null)
                {
                    statusMessage = "initing new host";
                    esxHost = new VMWareHost(server);
                    esxHost.AutomaticallyRefreshStaleConnection = true;
                    esxHost.IgnoreCertificateErrors = false;
                    ReqRespDNClient.Request.RecordErrMsg("HandleGetFullESXInfo - creating new connection", "");
                    try
                    {
                        statusMessage = "host Connect";
                        esxHost.Connect();
                        ReqRespDNClient.Request.RecordErrMsg("HandleGetFullESXInfo - connect", "succeeded");
                    }
                    catch (Exception except)
                    {
                        string msg = string.Format("Target: {0}    ", server) + except.Message + "    " + except.StackTrace;
                        ReqRespDNClient.Request.RecordErrMsg("HandleGetFullESXInfo - connect exception", msg);
                        archive.WriteToArchive("ERRID", 1u);
                        msg = string.Format("Failed to make ESX connection to {1}.  {0}", except.Message, server);
                        while (except.InnerException != null)
                        {
                            except = except.InnerException;
                            msg += string.Format("  \r\n{0}", except.Message);
                        }
                        archive.WriteToArchive("ERRINFO", msg);
                        returnCode = 1;
                    }
                    if (user.Length != 0)
                    {
                        if (returnCode == 0)
                        {
                            try
                            {
                                statusMessage = "host login";
                                esxHost.Login(user, pw, ref tempStatusMessage);
                                LogAndClear("HandleGetFullESXInfo - Login", ref tempStatusMessage);
                                string logMsg = string.Format("login succeeded - {0}, {1}", user, doDetailLogging ? pw : "(not logged)");
                                ReqRespDNClient.Request.RecordErrMsg("HandleGetFullESXInfo - login", logMsg);
                                statusMessage = "After login";
                            }
                            catch (Exception exp)
                            {
                                LogAndClear("HandleGetFullESXInfo - Login Exception", ref tempStatusMessage);
                                string logMsg = string.Format("failed to login - {0}, {1}", user, doDetailLogging ? pw : "(not logged)");
                                logMsg += "\r\n";
                                logMsg += exp.Message;
                                logMsg += "\r\n";
                                logMsg += exp.StackTrace;
                                ReqRespDNClient.Request.RecordErrMsg("HandleGetFullESXInfo - Login Exception", logMsg);
                                archive.WriteToArchive("ERRID", 2u);
                                logMsg = string.Format("Failed to login to ESX server {1} as {2}. {0}", exp.Message, server, user);
                                archive.WriteToArchive("ERRINFO", logMsg);
                                returnCode = 2;
                            }
                            if (returnCode != 0)
                            {
                                statusMessage = "host disconnect";
                                esxHost.Disconnect();
                                esxHost = null;
                            }
                        }
                    }
                }
                // Results are written only with a usable host. Otherwise the archive holds just
                // the error written above.
                if (returnCode == 0)
                {
                    if (esxHost != null)
                    {
                        //always pull static data
                        if (esxHost.SecondsSinceLastStaticHostQuery() > 30)//cache for 30 seconds -- prevent ongoin op from killing server
                        {
                            statusMessage = "before static-QueryStaticHostInformation";
                            esxHost.QueryStaticHostInformation(ref tempStatusMessage);
                            statusMessage = "after static-QueryStaticHostInformation";
                            LogAndClear("HandleGetFullESXInfo", ref tempStatusMessage);
                        }
                        if (esxHost.SecondsSinceLastVariableHostQuery() > 30)//cache for 30 seconds -- prevent ongoin op from killing server
                        {
                            statusMessage = "before dynamic-QueryVariableHostInformation";
                            esxHost.QueryVariableHostInformation(ref tempStatusMessage);
                            statusMessage = "after dynamic-QueryVariableHostInformation";
                            LogAndClear("HandleGetFullESXInfo", ref tempStatusMessage);
                            statusMessage = "before dynamic-QueryVirtualMachineInformation";
                            esxHost.QueryVirtualMachineInformation(ref tempStatusMessage);
                            statusMessage = "after dynamic-QueryVirtualMachineInformation";
                            LogAndClear("HandleGetFullESXInfo", ref tempStatusMessage);
                        }
                        statusMessage = "writing results to archive";
                        //this is the super-query
                        archive.WriteToArchive("_cpuMhz", esxHost.CpuMhz == null ? -1 : esxHost.CpuMhz.Value);
                        archive.WriteToArchive("_cpuModel", esxHost.CpuModel == null ? "" : esxHost.CpuModel);
                        archive.WriteToArchive("_memoryInstalledMB", esxHost.MemoryInstalledMB == null ? -1 : esxHost.MemoryInstalledMB.Value);
                        archive.WriteToArchive("_cpuCoreCount", esxHost.NumberOfCpuCores == null ? -1 : esxHost.NumberOfCpuCores.Value);
                        archive.WriteToArchive("_cpuPackageCount", esxHost.NumberOfCpuPackages == null ? -1 : esxHost.NumberOfCpuPackages.Value);
                        archive.WriteToArchive("_cpuThreadCount", esxHost.CpuThreadCount == null ? -1 : esxHost.CpuThreadCount.Value);
                        archive.WriteToArchive("_nicCount", esxHost.NicCount == null ? -1 : esxHost.NicCount.Value);
                        archive.WriteToArchive("_biosVersion", esxHost.BiosVersion == null ? "" : esxHost.BiosVersion);
                        // Dates are written as year-month-dayThour:minute:second with zero
                        // padding, four digits for the year and two for each other part, and no
                        // time zone.
                        archive.WriteToArchive("_biosRreleaseDate", esxHost.BiosReleaseDate == null ? "" : string.Format("{0:D4}-{1:D2}-{2:D2}T{3:D2}:{4:D2}:{5:D2}", esxHost.BiosReleaseDate.Value.Year, esxHost.BiosReleaseDate.Value.Month, esxHost.BiosReleaseDate.Value.Day, esxHost.BiosReleaseDate.Value.Hour, esxHost.BiosReleaseDate.Value.Minute, esxHost.BiosReleaseDate.Value.Second));
                        archive.WriteToArchive("_bootTimeUTC", esxHost.BootTimeUTC == null ? "" : string.Format("{0:D4}-{1:D2}-{2:D2}T{3:D2}:{4:D2}:{5:D2}", esxHost.BootTimeUTC.Value.Year, esxHost.BootTimeUTC.Value.Month, esxHost.BootTimeUTC.Value.Day, esxHost.BootTimeUTC.Value.Hour, esxHost.BootTimeUTC.Value.Minute, esxHost.BootTimeUTC.Value.Second));
                        archive.WriteToArchive("_powerState", esxHost.PowerState == null ? "" : esxHost.PowerState);
                        statusMessage = "writing CPU results to archive";
                        // Each list is written as a count followed by one element per item, and
                        // each item's values are written inside a using block of XMLStartElement
                        // named for the item type.
                        archive.WriteToArchive("CPUStatusCount", (uint)(esxHost._listCPUStatusInfo == null ? 0 : esxHost._listCPUStatusInfo.Count));
                        if (esxHost._listCPUStatusInfo != null)
                        {
                            foreach (CPUHealthStatus c in esxHost._listCPUStatusInfo)
                            {
                                using (XMLStartElement e = new XMLStartElement(archive, "Obj-CPUHealth"))
                                {
                                    archive.WriteToArchive("m_name", c.m_name == null ? "" : c.m_name);
                                    archive.WriteToArchive("m_status_key", c.m_status_key == null ? "" : c.m_status_key);
                                    archive.WriteToArchive("m_status_summary", c.m_status_summary == null ? "" : c.m_status_summary);
                                }
                            }
                        }
                        statusMessage = "writing mem results to archive";
                        archive.WriteToArchive("MemoryStatusCount", (uint)(esxHost._listMemoryStatusInfo == null ? 0 : esxHost._listMemoryStatusInfo.Count));
                        if (esxHost._listMemoryStatusInfo != null)
                        {
                            foreach (MemoryHealthStatus c in esxHost._listMemoryStatusInfo)
                            {
                                using (XMLStartElement e = new XMLStartElement(archive, "Obj-MemoryHealth"))
                                {
                                    archive.WriteToArchive("m_name", c.m_name == null ? "" : c.m_name);
                                    archive.WriteToArchive("m_status_key", c.m_status_key == null ? "" : c.m_status_key);
                                    archive.WriteToArchive("m_status_summary", c.m_status_summary == null ? "" : c.m_status_summary);
                                }
                            }
                        }
                        statusMessage = "writing storage results to archive";
                        //count only the 'relevant' items
                        uint relevantStorageItemCount = 0;
                        if (esxHost._listStorageStatusInfo != null)
                        {
                            //only counting things that aren't a "error" type item
                            foreach(StorageHealthStatus h in esxHost._listStorageStatusInfo){
                                bool isIrrelevant = false;
                                if(h.m_name != null)
                                {
                                    string hNameU = h.m_name.ToUpper();
                                    //ignore known irrelevant HW status objs
                                    if ((hNameU.Contains("UNCONFIGURED DISK") && hNameU.Contains("DISK ERROR"))) //should be ignored, as it only means a disk possibly hasn't been configured -- isn't a problem.
                                    {
                                        isIrrelevant = true;
                                    }
                                }
                                if (isIrrelevant == false)
                                {
                                    relevantStorageItemCount++;
                                }
                            }
                        }
                        archive.WriteToArchive("StorageStatusCount", relevantStorageItemCount);
                        if (esxHost._listStorageStatusInfo != null)
                        {
                            foreach (StorageHealthStatus c in esxHost._listStorageStatusInfo)
                            {
                                //seem to be some issues w/ reading "unconfigured" physical disks -- just skip it if found
                                bool isIrrelevant = false;
                                if (c.m_name != null)
                                {
                                    string cNameU = c.m_name.ToUpper();
                                    if ((cNameU.Contains("UNCONFIGURED DISK") && cNameU.Contains("DISK ERROR"))) //should be ignored, as it only means a disk possibly hasn't been configured -- isn't a problem.
                                    {
                                        isIrrelevant = true;
                                    }
                                }

                                if (isIrrelevant == false)
                                {
                                    using (XMLStartElement e = new XMLStartElement(archive, "Obj-StorageHealth"))
                                    {
                                        archive.WriteToArchive("m_name", c.m_name == null ? "" : c.m_name);
                                        archive.WriteToArchive("m_status_key", c.m_status_key == null ? "" : c.m_status_key);
                                        archive.WriteToArchive("m_status_summary", c.m_status_summary == null ? "" : c.m_status_summary);
                                    }
                                }
                            }
                        }
                        statusMessage = "writing sensor results to archive";
                        archive.WriteToArchive("SensorCount", (uint)(esxHost._listNumericSensorStatus == null ? 0 : esxHost._listNumericSensorStatus.Count));
                        if (esxHost._listNumericSensorStatus != null)
                        {
                            foreach (NumericSensorStatus n in esxHost._listNumericSensorStatus)
                            {
                                using (XMLStartElement e = new XMLStartElement(archive, "Obj-Sensor"))
                                {
                                    archive.WriteToArchive("m_base_units", n.m_base_units == null ? "" : n.m_base_units);
                                    // Numeric sensor fields that are null are written as -1.
                                    archive.WriteToArchive("m_curr_reading", n.m_curr_reading == null ? -1 : n.m_curr_reading.Value);
                                    archive.WriteToArchive("m_status_key", n.m_status_key == null ? "" : n.m_status_key);
                                    archive.WriteToArchive("m_name", n.m_name == null ? "" : n.m_name);
                                    archive.WriteToArchive("m_rate_units", n.m_rate_units == null ? "" : n.m_rate_units);
                                    archive.WriteToArchive("m_sensor_type", n.m_sensor_type == null ? "" : n.m_sensor_type);
                                    archive.WriteToArchive("m_unit_modifier", n.m_unit_modifier == null ? -1 : n.m_unit_modifier.Value);
                                }
                            }
                        }
                        statusMessage = "writing datastore results to archive";
                        archive.WriteToArchive("DatastoreCount", (uint)(esxHost._listDatastores == null ? 0 : esxHost._listDatastores.Count));
                        if (esxHost._listDatastores != null)
                        {
                            foreach (VMwareDatastore d in esxHost._listDatastores)
                            {
                                using (XMLStartElement e = new XMLStartElement(archive, "Obj-Datastore"))
                                {
                                    archive.WriteToArchive("m_host", d.m_host == null ? "" : d.m_host);
                                    archive.WriteToArchive("m_name", d.m_name == null ? "" : d.m_name);
                                    archive.WriteToArchive("m_freeSpace", d.m_freeSpace);
                                    archive.WriteToArchive("m_capacity", d.m_capacity);
                                }
                            }
                        }
                        statusMessage = "writing more results to archive";
                        archive.WriteToArchive("_cpuUsageMHz", esxHost.CpuUsage == null ? -1 : esxHost.CpuUsage.Value);
                        archive.WriteToArchive("_cpuUsagePercentage", esxHost.CpuUsagePercentage == null ? -1 : esxHost.CpuUsagePercentage.Value);
                        archive.WriteToArchive("_memoryUsageMB", esxHost.MemoryUsageMB == null ? -1 : esxHost.MemoryUsageMB.Value);
                        archive.WriteToArchive("_upTime", esxHost.UpTime == null ? -1 : esxHost.UpTime.Value);
                        archive.WriteToArchive("_memoryUsagePercentage", esxHost.MemoryUsagePercentage == null ? -1 : esxHost.MemoryUsagePercentage.Value);
                        archive.WriteToArchive("_systemModel", esxHost.SystemModel == null ? "" : esxHost.SystemModel);
                        archive.WriteToArchive("_systemVendor", esxHost.SystemVendor == null ? "" : esxHost.SystemVendor);
                        archive.WriteToArchive("_name", esxHost.HostName);
                        archive.WriteToArchive("_virtualMachineCount", esxHost.VirtualMachineCount == null ? -1 : esxHost.VirtualMachineCount.Value);
                        archive.WriteToArchive("_vmWareBuild", esxHost.VMWareBuild == null ? -1 : esxHost.VMWareBuild.Value);
                        archive.WriteToArchive("_vmWareProductName", esxHost.VMWareProductName == null ? "" : esxHost.VMWareProductName);
                        archive.WriteToArchive("_vmWareVersion", esxHost.VMWareVersion == null ? "" : esxHost.VMWareVersion);
                        archive.WriteToArchive("_runningVirtualMachineCount", esxHost.RunningVirtualMachineCount == null ? -1 : esxHost.RunningVirtualMachineCount.Value);

                        statusMessage = "done writing to archive";
                        // The connection returns to the cache only if it was created less than
                        // five minutes ago and no other request has cached one for the same CID in
                        // the meantime. Otherwise it is disconnected. Example: a host created four
                        // minutes ago with a free slot is kept; at six minutes it is closed, and
                        // the next request connects afresh.
                        lock (m_esxHostMap)
                        {
                            bool keepHost = false;
                            if ((DateTime.Now - esxHost.CreatedTime()).TotalMinutes < 5)//only save connections for 5 minutes
                            {
                                keepHost = true;
                            }
                            if (keepHost)
                            {
                                statusMessage = "returning host";
                                if (!m_esxHostMap.ContainsKey(esxId))
                                {
                                    m_esxHostMap.Add(esxId, esxHost);
                                }
                                else
                                {
                                    keepHost = false;
                                }
                            }
                            if (!keepHost)
                            {
                                statusMessage = "host disconnect 2";
                                esxHost.Disconnect();
                                esxHost = null;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception not handled above writes ERRID 3 and sets code 5. The record
                // includes statusMessage to show which step failed.
                string msg = e.Message + "    " + e.StackTrace;
                msg += " pos: " + statusMessage;
                ReqRespDNClient.Request.RecordErrMsg("HandleGetFullESXInfo - outer catch", msg);
                archive.WriteToArchive("ERRID", 3u);
                msg = string.Format("Failed while querying ESX server {0} for user {1}. {2}", server, user, e.Message);
                archive.WriteToArchive("ERRINFO", msg);
                returnCode = 5;
            }//only catching to update err info
            // The archive is sent only when DEXID was given, embedded as
            // <DEXID>id</DEXID><DATA>xml</DATA>. The send's own result is not checked.
            if (archiveDEXID != null && archiveDEXID.Length != 0)
            {
                ReqRespDNClient.Request reqSender = new ReqRespDNClient.Request();
                string strOut = null;
                ReqRespDNClient.Request.rrCode statusOut = ReqRespDNClient.Request.rrCode.S_SUCCESS;
                reqSender.SendRequest(RID_DATA_EXCHANGE_PUT, string.Format("<DEXID>{0}</DEXID><DATA>{1}</DATA>",
                    archiveDEXID, archive.GetXML()), ref strOut,
                    ref statusOut, true, "HandleGetFullESXInfo");
            }
            else
            {
                returnCode = 6;
            }
            return returnCode;
        }
        /// <summary>
        /// Handles ESX requests by their INFO value. CONNECT tests a fresh connection and writes
        /// RES 1 or 0. AUTH connects and logs in on a new connection, writes ERRID 0 and OK on
        /// success, and always disconnects. STATIC and DYNAMIC reuse a cached connection when one
        /// exists and write a fixed set of keys. Connect and login failures appear only as ERRID
        /// and ERRINFO with code 0. Code 5 means an exception reached the outer catch, and 6 means
        /// DEXID was empty.
        /// </summary>
        private static uint HandleGetESXInfo(Arguments cmdLine)
        {
            XMLArchive archive = new XMLArchive(default(eXMLArchiveMode));
            string archiveDEXID = "";
            uint returnCode = 0;
            string infoType = "{not set}";
            string server = "{not set}";
            string user = "{not set}";
            string tempStatusMessage = "";
            string statusMessage = "";
            try
            {
                infoType = cmdLine["INFO"];
                server = cmdLine["SERVER"];
                archiveDEXID = cmdLine["DEXID"];
                bool doDetailLogging = cmdLine.Contains("LOG_PW");
                ReqRespDNClient.Request.RecordErrMsg(string.Format("HandleGetESXInfo - INFO:{0}  SERVER:{1}", infoType, server), "");
                // CONNECT needs no CID, USER or PW, and the connection is closed straight after
                // the state check.
                if (infoType == "CONNECT")
                {
                    VMWareHost hostObj = new VMWareHost(server);
                    hostObj.AutomaticallyRefreshStaleConnection = true;
                    hostObj.IgnoreCertificateErrors = false;
                    bool connectionOK = false;
                    try
                    {
                        hostObj.Connect();
                        if (hostObj.ConnectionState == ConnectionState.Connected)
                        {
                            connectionOK = true;
                        }
                        hostObj.Disconnect();
                    }
                    catch (Exception e)
                    {
                        string msg = e.Message + "    " + e.StackTrace;
                        ReqRespDNClient.Request.RecordErrMsg("HandleGetESXInfo - test connect", msg);
                        archive.WriteToArchive("ERRID", 1u);
                        msg = string.Format("Failed to make ESX connection to {1}.  {0}", e.Message, server);
                        archive.WriteToArchive("ERRINFO", msg);
                    }
                    archive.WriteToArchive("RES", (uint)(connectionOK ? 1 : 0));
                    ReqRespDNClient.Request.RecordErrMsg("HandleGetESXInfo - CONNECT result", (connectionOK ? "Success" : "Failed"));
                }
                // AUTH never takes a connection from the cache, so it always tests the credentials
                // on a new one.
                if (infoType == "AUTH" || infoType == "DYNAMIC" || infoType == "STATIC")
                {
                    uint esxId = Convert.ToUInt32(cmdLine["CID"]);
                    user = cmdLine["USER"];
                    string pw = cmdLine["PW"];

                    VMWareHost hostObj = null;
                    if (infoType != "AUTH")
                    {
                        lock (m_esxHostMap)
                        {
                            if (m_esxHostMap.ContainsKey(esxId))
                            {
                                hostObj = m_esxHostMap[esxId];
                                m_esxHostMap.Remove(esxId);
                                ReqRespDNClient.Request.RecordErrMsg("HandleGetESXInfo - using cached connection", "");
                            }
                        }
                    }
                    // goingToContinue becomes false after a failed connect or login, and for AUTH
                    // once its check is done. Only while it stays true do STATIC and DYNAMIC run.
                    bool goingToContinue = true;
                    // A cached connection is used as it is, without the probe query that FULLESX
                    // makes.
                    if (hostObj == null)
                    {
                        hostObj = new VMWareHost(server);
                        hostObj.AutomaticallyRefreshStaleConnection = true;
                        hostObj.IgnoreCertificateErrors = false;
                        ReqRespDNClient.Request.RecordErrMsg("HandleGetESXInfo - creating new connection", "");
                        try
                        {
                            hostObj.Connect();
                            ReqRespDNClient.Request.RecordErrMsg("HandleGetESXInfo - connect", "succeeded");
                        }
                        catch (Exception e)
                        {
                            string msg = string.Format("Target: {0}    ", server) + e.Message + "    " + e.StackTrace;
                            ReqRespDNClient.Request.RecordErrMsg("HandleGetESXInfo - connect exception", msg);
                            archive.WriteToArchive("ERRID", 1u);
                            msg = string.Format("Failed to make ESX connection to {1}.  {0}", e.Message, server);
                            archive.WriteToArchive("ERRINFO", msg);
                            goingToContinue = false;
                        }
                        // Login happens only if USER is non-empty and connect worked. With an
                        // empty USER the connection carries on without logging in.
                        if (user.Length != 0 & goingToContinue == true)
                        {
                            try
                            {
                                hostObj.Login(user, pw, ref tempStatusMessage);
                                LogAndClear("HandleGetESXInfo", ref tempStatusMessage);
                                string logMsg = string.Format("login succeeded - {0}, {1}", user, doDetailLogging ? pw : "(not logged)");
                                ReqRespDNClient.Request.RecordErrMsg("HandleGetESXInfo - login", logMsg);
                                statusMessage = "After login";
                            }
                            catch (Exception exp)
                            {
                                LogAndClear("HandleGetESXInfo - Login Exception", ref tempStatusMessage);
                                string logMsg = string.Format("failed to login - {0}, {1}", user, doDetailLogging ? pw : "(not logged)");
                                logMsg += "\r\n";
                                logMsg += exp.Message;
                                logMsg += "\r\n";
                                logMsg += exp.StackTrace;
                                ReqRespDNClient.Request.RecordErrMsg("HandleGetESXInfo - login exception", logMsg);
                                archive.WriteToArchive("ERRID", 2u);
                                logMsg = string.Format("Failed to login to ESX server {1} as {2}. {0}", exp.Message, server, user);
                                archive.WriteToArchive("ERRINFO", logMsg);
                                goingToContinue = false;
                            }
                            if (goingToContinue == false)
                            {
                                hostObj.Disconnect();
                            }
                        }
                        // Logout is called only after a successful check, and the connection is
                        // disconnected in every AUTH case.
                        if (infoType == "AUTH")
                        {
                            //authentication check is all that was asked for
                            if (goingToContinue)
                            {
                                archive.WriteToArchive("ERRID", 0u);
                                archive.WriteToArchive("ERRINFO", "OK");

                                hostObj.Logout();
                            }
                            hostObj.Disconnect();
                            goingToContinue = false;
                        }
                    }
                    if (goingToContinue)
                    {
                        if (infoType == "STATIC")
                        {
                            statusMessage = "in Static";
                            // Queries again only if the last static query was over 30 seconds ago.
                            // Otherwise the cached values are written.
                            if (hostObj.SecondsSinceLastStaticHostQuery() > 30)//cache for 30 seconds -- prevent ongoin op from killing server
                            {
                                statusMessage = "before static-QueryStaticHostInformation";
                                hostObj.QueryStaticHostInformation(ref tempStatusMessage);
                                statusMessage = "after static-QueryStaticHostInformation";
                                LogAndClear("HandleGetESXInfo", ref tempStatusMessage);
                            }
                            statusMessage = "before static-writing";
                            archive.WriteToArchive("PROD", hostObj.VMWareProductName);
                            archive.WriteToArchive("PRODv", hostObj.VMWareVersion);
                            // These values are read through .Value without null checks. A value
                            // the host did not report therefore throws, and the outer catch turns
                            // that into ERRID 3 and code 5.
                            archive.WriteToArchive("BOOTUTC", string.Format("{0:D4}-{1:D2}-{2:D2}T{3:D2}:{4:D2}:{5:D2}", hostObj.BootTimeUTC.Value.Year, hostObj.BootTimeUTC.Value.Month, hostObj.BootTimeUTC.Value.Day, hostObj.BootTimeUTC.Value.Hour, hostObj.BootTimeUTC.Value.Minute, hostObj.BootTimeUTC.Value.Second));
                            archive.WriteToArchive("CPUm", hostObj.CpuModel);
                            archive.WriteToArchive("CPUc", (uint)hostObj.NumberOfCpuPackages.Value);
                            archive.WriteToArchive("CPUs", (uint)hostObj.CpuMhz.Value);
                            archive.WriteToArchive("MEMi", (uint)hostObj.MemoryInstalledMB.Value);
                            archive.WriteToArchive("MBVendor", hostObj.SystemVendor);
                            archive.WriteToArchive("MBModel", hostObj.SystemModel);
                            statusMessage = "after static-QueryStaticHostInformation";
                        }
                        else if (infoType == "DYNAMIC")
                        {
                            statusMessage = "in dynamic";
                            if (hostObj.SecondsSinceLastVariableHostQuery() > 30)//cache for 30 seconds -- prevent ongoin op from killing server
                            {
                                statusMessage = "before dynamic-QueryVariableHostInformation";
                                hostObj.QueryVariableHostInformation(ref tempStatusMessage);
                                statusMessage = "after dynamic-QueryVariableHostInformation";
                                LogAndClear("HandleGetESXInfo", ref tempStatusMessage);
                                statusMessage = "before dynamic-QueryVirtualMachineInformation";
                                hostObj.QueryVirtualMachineInformation(ref tempStatusMessage);
                                statusMessage = "after dynamic-QueryVirtualMachineInformation";
                                LogAndClear("HandleGetESXInfo", ref tempStatusMessage);
                            }
                            statusMessage = "before dynamic-write";
                            archive.WriteToArchive("CPUp", (uint)hostObj.CpuUsagePercentage.Value);
                            archive.WriteToArchive("MEMp", (uint)hostObj.MemoryUsagePercentage.Value);
                            archive.WriteToArchive("RVMc", (uint)hostObj.RunningVirtualMachineCount.Value);
                            archive.WriteToArchive("IVMc", (uint)hostObj.VirtualMachineCount.Value);
                            archive.WriteToArchive("BOOTUTC", string.Format("{0:D4}-{1:D2}-{2:D2}T{3:D2}:{4:D2}:{5:D2}", hostObj.BootTimeUTC.Value.Year, hostObj.BootTimeUTC.Value.Month, hostObj.BootTimeUTC.Value.Day, hostObj.BootTimeUTC.Value.Hour, hostObj.BootTimeUTC.Value.Minute, hostObj.BootTimeUTC.Value.Second));
                            // Datastores are written as DISKCOUNT followed by indexed keys. With
                            // two stores that is DISKNAME0, DISKFREE0 and DISKCAPACITY0, then the
                            // same three with 1.
                            archive.WriteToArchive("DISKCOUNT", (uint)hostObj._listDatastores.Count);
                            for (int ix = 0; ix < hostObj._listDatastores.Count; ix++)
                            {
                                archive.WriteToArchive(string.Format("DISKNAME{0}", ix), hostObj._listDatastores[ix].m_name);
                                archive.WriteToArchive(string.Format("DISKFREE{0}", ix), hostObj._listDatastores[ix].m_freeSpace);
                                archive.WriteToArchive(string.Format("DISKCAPACITY{0}", ix), hostObj._listDatastores[ix].m_capacity);
                            }

                            statusMessage = "after dynamic-QueryVirtualMachineInformation";
                        }
                        else
                        {
                            ReqRespDNClient.Request.RecordErrMsg("HandleGetESXInfo", string.Format("Unrecognized infoType of {0}", infoType));
                        }
                        // The same rule as FULLESX applies: the connection is cached if it is
                        // under five minutes old and the slot is free, and closed otherwise.
                        lock (m_esxHostMap)
                        {
                            bool keepHost = false;
                            if ((DateTime.Now - hostObj.CreatedTime()).TotalMinutes < 5)//only save connections for 5 minutes
                            {
                                keepHost = true;
                            }
                            if (keepHost)
                            {
                                statusMessage = "returning host";
                                if (!m_esxHostMap.ContainsKey(esxId))
                                {
                                    m_esxHostMap.Add(esxId, hostObj);
                                }
                                else
                                {
                                    keepHost = false;
                                }
                            }
                            if (!keepHost)
                            {
                                hostObj.Disconnect();
                                hostObj = null;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                string msg = e.Message + "    " + e.StackTrace;
                msg = msg + "pos: " + statusMessage;
                ReqRespDNClient.Request.RecordErrMsg(string.Format("HandleGetESXInfo - outer catch, InfoType:{0}", infoType), msg);
                archive.WriteToArchive("ERRID", 3u);
                msg = string.Format("Failed while querying ESX server {0} for user {1}. {2} {3}", server, user, infoType, e.Message);
                archive.WriteToArchive("ERRINFO", msg);
                returnCode = 5;
            }//only catching to update err info
            // Same send as FULLESX. An empty DEXID gives code 6 whatever happened above.
            if (archiveDEXID != null && archiveDEXID.Length != 0)
            {
                ReqRespDNClient.Request reqSender = new ReqRespDNClient.Request();
                string strOut = null;
                ReqRespDNClient.Request.rrCode statusOut = ReqRespDNClient.Request.rrCode.S_SUCCESS;
                reqSender.SendRequest(RID_DATA_EXCHANGE_PUT, string.Format("<DEXID>{0}</DEXID><DATA>{1}</DATA>",
                    archiveDEXID, archive.GetXML()), ref strOut,
                    ref statusOut, true, "HandleGetESXInfo");
            }
            else
            {
                returnCode = 6;
            }
            return returnCode;
        }

        /// <summary>
        /// Plays the FILE argument in one of three ways chosen by playType and returns 0, or
        /// E_SERVER_EXCEPTION if anything throws. Types 1 and 3 block the pool thread until
        /// playback ends or a time limit passes. Type 2 starts playback without waiting and returns
        /// at once.
        /// </summary>
        private static uint HandlePlayWaveRequest(Arguments cmdLine, int playType)
        {
            string fileName = "";
            try
            {
                fileName = cmdLine["FILE"];

                int deviceIndex = 0;
                // DEV is optional: a missing or non-numeric value leaves device index 0.
                try
                {
                    deviceIndex = Convert.ToInt16(cmdLine["DEV"]);
                }
                catch (Exception)
                {
                }
                ReqRespDNClient.Request.RecordErrMsg(string.Format("Helper.HandlePlayWaveRequest({0})", playType), fileName);
                // Types up to 1 check the playback state once a second, up to 120 times, so about
                // two minutes at most. They then wait 1.5 s more before the device and reader are
                // disposed.
                if (playType <= 1)
                {
                    using (var audioFile = new AudioFileReader(fileName))
                    {
                        using (var outputDevice = new WaveOutEvent())
                        {
                            outputDevice.Init(audioFile);
                            outputDevice.Play();
                            ReqRespDNClient.Request.RecordErrMsg("Helper.HandlePlayWaveRequest", "Play started");
                            int count = 120; //2 minutes before we just know its not working...
                            while (outputDevice.PlaybackState == PlaybackState.Playing && count > 0)
                            {
                                count--;
                                Thread.Sleep(1000);
                            }
                            ReqRespDNClient.Request.RecordErrMsg("Helper.HandlePlayWaveRequest", "Play ended");
                            Thread.Sleep(1500); //extra.1/2s finished too early
                        }
                    }
                }
                if (2 == playType)//simple player
                {
                    // SND_ASYNC makes the call return before the sound finishes.
                    PA_Native.NativeMethods.PlaySound(fileName, 0, PA_Native.NativeMethods.PlaySoundFlags.SND_ASYNC | PA_Native.NativeMethods.PlaySoundFlags.SND_FILENAME | PA_Native.NativeMethods.PlaySoundFlags.SND_SYSTEM);
                }
                if (3 == playType)//naudio
                {
                    WaveCallbackInfo callback = WaveCallbackInfo.NewWindow();
                    IWavePlayer play = null;
                    // Device index 0 selects DirectSound output, and any other value selects
                    // WaveOut with a window callback, both with 300 ms latency. The index only
                    // chooses between these two.
                    if (deviceIndex == 0)
                    {
                        play = new DirectSoundOut(300);
                    }
                    else
                    {
                        WaveOut waveOut = new WaveOut(callback);
                        waveOut.DesiredLatency = 300;
                        play = waveOut;
                    }
                    WaveStream mainOutputStream = new WaveFileReader(fileName);
                    // Input that is not PCM is converted to PCM and block-aligned. Anything that
                    // is then not 16-bit is converted to 16 bits at the same sample rate and
                    // channel count, before WaveChannel32 wraps it for playback.
                    if (mainOutputStream.WaveFormat.Encoding != WaveFormatEncoding.Pcm)
                    {
                        mainOutputStream = WaveFormatConversionStream.CreatePcmStream(mainOutputStream);
                        mainOutputStream = new BlockAlignReductionStream(mainOutputStream);
                    }
                    if (mainOutputStream.WaveFormat.BitsPerSample != 16)
                    {
                        mainOutputStream = new WaveFormatConversionStream(new WaveFormat(mainOutputStream.WaveFormat.SampleRate, 16, mainOutputStream.WaveFormat.Channels), mainOutputStream);
                    }

                    WaveChannel32 volumeStream = new WaveChannel32(mainOutputStream);
                    play.Init(volumeStream);
                    play.Play();
                    // 120 checks 500 ms apart cap the wait at 60 seconds, followed by 1.5 s extra
                    // before stopping and disposing.
                    int count = 120; //1 minute before we just know its not working...
                    while (play.PlaybackState == PlaybackState.Playing && count > 0)
                    {
                        count--;
                        Thread.Sleep(500);
                    }
                    Thread.Sleep(1500); //extra.1/2s finished too early
                    play.Stop();
                    mainOutputStream.Close();
                    volumeStream.Close();
                    play.Dispose();
                    mainOutputStream.Dispose();
                    volumeStream.Dispose();
                }
                return 0;
            }
            catch (Exception e)
            {
                ReqRespDNClient.Request.RecordErrMsg("Helper.HandlePlayWaveRequest", String.Format("Exception: {0}, Stack={1}, filename={2}", e.Message, e.StackTrace, fileName));
                return (uint)ReqRespDNClient.Request.rrCode.E_SERVER_EXCEPTION;
            }
        }

        /// <summary>
        /// Fetches the chart's XML with a data-exchange get for DEXID and passes it to
        /// CreateChartsClass. Returns E_REQUEST_FAILED when the chart code reports error text, and
        /// 0 otherwise. It has no catch of its own, so an exception reaches ProcessReq and is
        /// stored as HELPER_E_EXCEPTION.
        /// </summary>
        private static uint HandleChartRequest(Arguments cmdLine)
        {
            string dexIDIn = cmdLine["DEXID"];
            //grab the data
            ReqRespDNClient.Request reqSender = new ReqRespDNClient.Request();
            string strOut = "";
            ReqRespDNClient.Request.rrCode statusOut = ReqRespDNClient.Request.rrCode.S_SUCCESS;
            // The get's status is not checked, and whatever text comes back, possibly empty, goes
            // to the chart code.
            reqSender.SendRequest(RID_DATA_EXCHANGE_GET, string.Format("<DEXID>{0}</DEXID>", dexIDIn),
                ref strOut, ref statusOut, true, "HandleChartRequest-GetData");

            CreateChartsClass ccc = new CreateChartsClass();
            // Pauses of 300 ms come before and after chart creation.
            Thread.Sleep(TimeSpan.FromMilliseconds(300));
            DateTime startTime = DateTime.Now;
            ReqRespDNClient.Request.RecordErrMsg("Helper.HandleChartRequest", "Start");
            string errOut = "";
            ccc.CreateGraphicForReportFromXML(strOut, ref errOut);
            TimeSpan ts = DateTime.Now - startTime;
            // Elapsed seconds are cast to short, which drops the fraction.
            ReqRespDNClient.Request.RecordErrMsg("Helper.HandleChartRequest", String.Format("End: took {0} seconds", (short)ts.TotalSeconds));
            Thread.Sleep(TimeSpan.FromMilliseconds(300));
            if (errOut.Length != 0)
            {
                ReqRespDNClient.Request.RecordErrMsg("Helper.HandleChartRequest - Err", errOut);
                return (uint)ReqRespDNClient.Request.rrCode.E_REQUEST_FAILED;
            }
            return 0;
        }

        /// <summary>
        /// Fetches a URL with GET, bypassing caches, without keep-alive and with a 30-second
        /// timeout, and reads the body as UTF-8. Returns null if anything throws. timeToLoad is set
        /// on every path, failures included.
        /// </summary>
        static private string DownloadPage(string url, out TimeSpan timeToLoad)
        {
            string rett = null;
            DateTime t1 = DateTime.Now;
            try
            {
                HttpWebRequest wrGetURL = ((HttpWebRequest)WebRequest.Create(url));
                wrGetURL.UserAgent = string.Format("Mozilla/4.0 (compatible; MSIE+9.0; PA_ReqRespDN)");
                wrGetURL.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
                wrGetURL.KeepAlive = false;
                wrGetURL.Timeout = 30000;
                wrGetURL.Method = "GET";
                WebResponse wrResp = wrGetURL.GetResponse();
                Stream objStream = wrResp.GetResponseStream();
                StreamReader objReader = new StreamReader(objStream, System.Text.Encoding.UTF8);
                rett = objReader.ReadToEnd();
                objReader.Close();
                objStream.Close();
                wrResp.Close();
            }
            catch (Exception)
            {
            }
            timeToLoad = DateTime.Now - t1;
            return rett;
        }
    }
}
