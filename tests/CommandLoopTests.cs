// Tests of the helper's command loop (BraviRa) as the service drives it: the monitoring-service
// stand-in started as a process with --helper, commands on its standard input, its request log and KEY/CODE lines read back.
// Sound goes to the sound-device stand-in (stubs/winmm, libwinmm.so beside BraviRa.exe), which appends what it is sent to
// the file named by WINMM_STANDIN_OUT.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>
    /// xUnit builds a new instance per test, so each test gets its own service process, temp
    /// directory and line queue, all torn down in Dispose.
    /// </summary>
    public class CommandLoopTests : IDisposable
    {
        const string Esx = "-SERVER=esx-sample -CID=21 -USER=root";
        readonly string m_dir = Path.Combine(Path.GetTempPath(), "cmdloop-" + Guid.NewGuid().ToString("N"));
        readonly BlockingCollection<string> m_lines = new BlockingCollection<string>();
        readonly Process m_proc;

        internal static string Root()
        {
            foreach (string start in new[] { Directory.GetCurrentDirectory(), AppDomain.CurrentDomain.BaseDirectory })
            {
                for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
                {
                    if (File.Exists(Path.Combine(d.FullName, "Monitoring.sln")))
                        return d.FullName;
                }
            }
            throw new DirectoryNotFoundException("Monitoring.sln");
        }

        // A port nothing listens on now, for a server of the test's own on 127.0.0.1.
        internal static int FreePort()
        {
            // Port 0 lets the system pick one; the listener is stopped before returning so the
            // server under test can bind it.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public CommandLoopTests()
        {
            string root = Root();
            string data = Path.Combine(root, "stubs", "MonitorService", "data");
            Directory.CreateDirectory(Path.Combine(m_dir, "dex"));
            File.Copy(Path.Combine(data, "service.xml"), Path.Combine(m_dir, "service.xml"));
            string chart = File.ReadAllText(Path.Combine(data, "dex", "chart.xml"));
            // The lazy .*? replaces each FILE element on its own, pointing the chart at this
            // test's directory, where Chart_PngWritten reads it.
            File.WriteAllText(Path.Combine(m_dir, "dex", "chart.xml"), Regex.Replace(chart, "<FILE>.*?</FILE>", "<FILE>" + Path.Combine(m_dir, "chart.png") + "</FILE>"));
            int port = FreePort();
            ProcessStartInfo psi = new ProcessStartInfo("mono", string.Format("\"{0}\" {1} \"{2}\" --helper \"{3}\"",
                Path.Combine(root, "stubs", "MonitorService", "bin", "Release", "MonitorService.exe"), port, Path.Combine(m_dir, "service.xml"),
                Path.Combine(root, "BraviRa", "bin", "Release", "BraviRa.exe")));
            psi.UseShellExecute = false;
            psi.RedirectStandardInput = true;
            psi.RedirectStandardOutput = true;
            psi.EnvironmentVariables["WINMM_STANDIN_OUT"] = Path.Combine(m_dir, "played.raw");
            m_proc = Process.Start(psi);
            // The handler is attached before BeginOutputReadLine so no line is missed; null Data
            // marks the end of the stream.
            m_proc.OutputDataReceived += (s, e) => { if (e.Data != null) m_lines.Add(e.Data); };
            m_proc.BeginOutputReadLine();
            // Commands are sent only once the service has printed its GO line, which is awaited
            // for up to 60 s.
            Assert.Contains(ReadUntil("GO ", 60), x => x.StartsWith("GO "));
        }

        public void Dispose()
        {
            // Closing standard input ends the command loop; the process gets 20 s to exit before
            // it is killed.
            m_proc.StandardInput.Close();
            if (!m_proc.WaitForExit(20000))
                m_proc.Kill();
            File.Delete(Path.Combine(Path.GetTempPath(), "MonitorService_helper_" + m_proc.Id + ".log"));
            Directory.Delete(m_dir, true);
        }

        List<string> ReadUntil(string prefix, int seconds)
        {
            List<string> lines = new List<string>();
            DateTime end = DateTime.Now.AddSeconds(seconds);
            string line;
            // Remaining time is recomputed on each pass and clamped at 0, since TryTake treats -1
            // as wait forever and rejects other negatives.
            while (m_lines.TryTake(out line, Math.Max(0, (int)(end - DateTime.Now).TotalMilliseconds)))
            {
                lines.Add(line);
                if (line.StartsWith(prefix))
                    return lines;
            }
            throw new TimeoutException("no " + prefix + " line; got: " + string.Join("\n", lines));
        }

        // Sends one command; returns its return code and the lines printed meanwhile.
        uint Run(string command, out List<string> lines)
        {
            m_proc.StandardInput.WriteLine(command);
            lines = ReadUntil("KEY ", 120);
            // The return code is the fourth space-separated field of the KEY line, parsed unsigned
            // because codes such as 0xFFFFFFFC exceed int.
            return Convert.ToUInt32(lines.Last().Split(' ')[3]);
        }

        static string Stored(List<string> lines, int dexID)
        {
            string prefix = string.Format("RID 34 RC 0 STORED DEXID {0}: ", dexID);
            // Single demands exactly one stored line for that DEXID and throws on none or several.
            return lines.Single(x => x.StartsWith(prefix)).Substring(prefix.Length);
        }

        [Fact]
        public void SetSessionID_UnknownCommand_UnknownKey()
        {
            List<string> lines;
            Assert.Equal(0u, Run("SETSSID|-X=1  -SESSID=loop-session", out lines));
            Assert.Equal(0u, Run("CHART|-DEXID=101", out lines));
            Assert.Contains(lines, x => x.StartsWith("RID 35 RC 0 [SID loop-session] <DEXID>101</DEXID>"));
            Assert.Equal(0xFFFFFFFCu, Run("NOSUCHCOMMAND|-X=1", out lines));
            Assert.Equal(4294967294u, Run("RETCODE 12345", out lines));
        }

        [Theory]
        [InlineData("CONNECT", "esx-sample-pw", "<RES>1</RES>")]
        [InlineData("AUTH", "esx-sample-pw", "<ERRID>0</ERRID><ERRINFO>OK</ERRINFO>")]
        [InlineData("AUTH", "wrong", "<ERRID>2</ERRID>")]
        [InlineData("STATIC", "esx-sample-pw", "<PRODv>7.0.3</PRODv>")]
        [InlineData("DYNAMIC", "esx-sample-pw", "<DISKCOUNT>2</DISKCOUNT><DISKNAME0>datastore1</DISKNAME0>")]
        public void Esx_ArchivePut(string info, string pw, string expected)
        {
            List<string> lines;
            Assert.Equal(0u, Run(string.Format("ESX|-INFO={0} {1} -PW={2} -DEXID=501", info, Esx, pw), out lines));
            Assert.Contains(expected, Stored(lines, 501));
        }

        [Fact]
        public void FullEsx_UnconfiguredDiskFiltered()
        {
            List<string> lines;
            Assert.Equal(0u, Run("FULLESX|" + Esx + " -PW=esx-sample-pw -DEXID=502", out lines));
            string stored = Stored(lines, 502);
            Assert.Contains("<_cpuMhz>2600</_cpuMhz>", stored);
            Assert.Contains("<StorageStatusCount>2</StorageStatusCount>", stored);
            Assert.DoesNotContain("Unconfigured Disk", stored);
        }

        [Fact]
        public void Chart_PngWritten()
        {
            List<string> lines;
            Assert.Equal(0u, Run("CHART|-DEXID=101", out lines));
            byte[] png = File.ReadAllBytes(Path.Combine(m_dir, "chart.png"));
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4).ToArray());
        }

        [Fact]
        public void PlayWave1And2_PlayTheFilesSamples_MissingFileFails()
        {
            // 16-bit mono 8000 Hz, 2400 samples: 0.3 s, exactly WaveOutEvent's two 150 ms buffers (no zero padding).
            byte[] pcm = Enumerable.Range(0, 2400).SelectMany(i => BitConverter.GetBytes((short)(Math.Sin(i / 5.0) * 16000))).ToArray();
            string wave = Path.Combine(m_dir, "tone.wav");
            using (BinaryWriter w = new BinaryWriter(File.Create(wave)))
            {
                // ToCharArray writes the bare tags; writing the string would add BinaryWriter's
                // length prefix.
                w.Write("RIFF".ToCharArray());
                // RIFF size counts everything after this field: 4 ("WAVE") + 8 + 16 (fmt) + 8
                // (data header) = 36, plus the 4800 sample bytes.
                w.Write(36 + pcm.Length);
                w.Write("WAVEfmt ".ToCharArray());
                w.Write(16);
                w.Write((short)1); // PCM
                w.Write((short)1); // mono
                w.Write(8000);
                w.Write(16000);
                w.Write((short)2);
                w.Write((short)16);
                w.Write("data".ToCharArray());
                w.Write(pcm.Length);
                w.Write(pcm);
            }
            List<string> lines;
            Assert.Equal(0u, Run("PLAYWAVE1|-FILE=" + wave + " -DEV=0", out lines));
            Assert.Equal(0u, Run("PLAYWAVE2|-FILE=" + wave + " -DEV=0", out lines));
            // 1 plays AudioFileReader's float samples (sample / 32768), 2 the file's data chunk as it is.
            byte[] floats = Enumerable.Range(0, pcm.Length / 2).SelectMany(i => BitConverter.GetBytes(BitConverter.ToInt16(pcm, i * 2) / 32768f)).ToArray();
            // Both plays land in one file in order, so the float copy comes first.
            Assert.Equal(floats.Concat(pcm).ToArray(), File.ReadAllBytes(Path.Combine(m_dir, "played.raw")));
            Assert.Equal(0x80000008u, Run("PLAYWAVE1|-FILE=" + Path.Combine(m_dir, "none.wav") + " -DEV=0", out lines));
        }
    }

    public class RunCheckTests
    {
        // The start test shows its message box and waits there (under Xvfb) until the box is closed.
        [Fact]
        public void RunCheck_WaitsOnTheStartTestBox()
        {
            // GNU timeout exits 124 only when it had to stop the command, so that code means
            // BraviRa was still waiting after 8 s; -k 5 kills it if TERM is ignored, well inside
            // the 30 s wait.
            ProcessStartInfo psi = new ProcessStartInfo("timeout", "-k 5 8 xvfb-run -a mono \"" +
                Path.Combine(CommandLoopTests.Root(), "BraviRa", "bin", "Release", "BraviRa.exe") + "\" -RUN-CHECK");
            psi.UseShellExecute = false;
            using (Process p = Process.Start(psi))
            {
                Assert.True(p.WaitForExit(30000));
                Assert.Equal(124, p.ExitCode);
            }
        }
    }
}
