// Stands in for the monitoring service's start of its helper program (BraviRa): the named map and the three
// named events, the registry keys Windows always has, the helper's Main run in this process (Mono's named
// maps and events do not cross processes), then each standard-input line sent as a command.
using System;
using System.Diagnostics;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Text;
using System.Threading;
using Microsoft.Win32;

namespace MonitorService
{
    public static class HelperLauncher
    {
        const int IPCThreshold = 65536;
        const uint NOT_DONE = 0xFFFFFFFF;
        const int GoWaitSeconds = 60;
        const int CommandWaitSeconds = 300;

        static MemoryMappedFile s_map;
        static MemoryMappedViewAccessor s_view;
        static EventWaitHandle s_request;
        static EventWaitHandle s_response;

        // The keys Request.GetInstalledDotNetVersions and GetSChannelSupportedProtocols read.
        public static void SeedRegistry()
        {
            using (RegistryKey k = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full"))
            {
                k.SetValue("Version", "4.8.04084");
                k.SetValue("Release", 528040, RegistryValueKind.DWord);
            }
            using (RegistryKey k = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v3.5"))
            {
                k.SetValue("Version", "3.5.30729.4926");
                k.SetValue("SP", 1, RegistryValueKind.DWord);
                k.SetValue("Install", 1, RegistryValueKind.DWord);
            }
            using (RegistryKey k = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Protocols\TLS 1.2\Client"))
            {
                k.SetValue("Enabled", 1, RegistryValueKind.DWord);
            }
        }

        public static int Run(string helperPath, int port)
        {
            int pid = Process.GetCurrentProcess().Id;
            string prefix = "MonitorService_" + pid + "_";
            s_map = MemoryMappedFile.CreateNew(prefix + "Map", IPCThreshold);
            s_view = s_map.CreateViewAccessor(0, IPCThreshold);
            s_request = new EventWaitHandle(false, EventResetMode.AutoReset, prefix + "Request");
            s_response = new EventWaitHandle(false, EventResetMode.AutoReset, prefix + "Response");
            EventWaitHandle shuttingDown = new EventWaitHandle(false, EventResetMode.AutoReset, prefix + "ShuttingDown");
            SeedRegistry();

            string log = Path.Combine(Path.GetTempPath(), "MonitorService_helper_" + pid + ".log");
            string[] args = { "http://127.0.0.1", port.ToString(), IPCThreshold.ToString(), prefix + "Map", prefix + "Request", prefix + "Response", prefix + "ShuttingDown",
                pid.ToString(), "D", log, "1000000", "10", "30", "http://127.0.0.1", port.ToString() };
            Server.Print("HELPER {0} {1}", helperPath, string.Join(" ", args));
            Thread helper = new Thread(() =>
            {
                try
                {
                    AppDomain.CurrentDomain.ExecuteAssembly(helperPath, args);
                }
                catch (Exception e)
                {
                    Server.Print("HELPER FAILED {0}", e.Message);
                }
            });
            helper.IsBackground = true;
            helper.Start();

            string go = null;
            for (DateTime end = DateTime.Now.AddSeconds(GoWaitSeconds); go == null && DateTime.Now < end && helper.IsAlive; Thread.Sleep(100))
            {
                string text = ReadText();
                if (text.StartsWith("GO "))
                {
                    go = text;
                }
            }
            if (go == null)
            {
                Server.Print("HELPER DID NOT START (log: {0})", log);
                return 1;
            }
            Server.Print(go);
            string helperPID = go.Substring(3);

            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0)
                {
                    continue;
                }
                uint key, code;
                if (line.StartsWith("RETCODE "))
                {
                    // Asks once for the code of a key typed in.
                    if (uint.TryParse(line.Substring(8).Trim(), out key) && Send(string.Format("RETCODE {0} |{1}", helperPID, key), out code))
                    {
                        Server.Print("KEY {0} CODE {1}", key, code);
                    }
                    continue;
                }
                if (!Send(line, out key))
                {
                    continue;
                }
                code = NOT_DONE;
                for (DateTime end = DateTime.Now.AddSeconds(CommandWaitSeconds); code == NOT_DONE && DateTime.Now < end; )
                {
                    Thread.Sleep(200);
                    if (!Send(string.Format("RETCODE {0} |{1}", helperPID, key), out code))
                    {
                        break;
                    }
                }
                Server.Print("KEY {0} CODE {1}", key, code);
            }
            shuttingDown.Set();
            Server.Print("END");
            return 0;
        }

        static string ReadText()
        {
            byte[] bytes = new byte[IPCThreshold];
            s_view.ReadArray(0, bytes, 0, bytes.Length);
            string text = Encoding.Unicode.GetString(bytes);
            int nul = text.IndexOf('\0');
            return (nul < 0) ? text : text.Substring(0, nul);
        }

        // Writes the command into the map, signals the request event and reads the four bytes the helper answers with.
        static bool Send(string command, out uint answer)
        {
            answer = NOT_DONE;
            byte[] bytes = new byte[IPCThreshold];
            byte[] cmd = Encoding.Unicode.GetBytes(command);
            if (cmd.Length > bytes.Length)
            {
                Server.Print("COMMAND TOO LONG {0}", command);
                return false;
            }
            cmd.CopyTo(bytes, 0);
            s_view.WriteArray(0, bytes, 0, bytes.Length);
            s_view.Flush();
            s_response.Reset();
            s_request.Set();
            if (!s_response.WaitOne(TimeSpan.FromSeconds(30)))
            {
                Server.Print("NO RESPONSE {0}", command);
                return false;
            }
            answer = s_view.ReadUInt32(0);
            return true;
        }
    }
}
