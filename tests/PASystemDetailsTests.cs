using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;
using PASystemDetails;
using Xunit;

namespace Tests
{
    public class PASystemDetailsTests
    {
        // Runs StartScripts with the folder first on PATH (restored after) and reads back the three lists.
        static JObject StartWith(string folder)
        {
            string path = Environment.GetEnvironmentVariable("PATH");
            // Prepending the folder makes its powershell found before any other on PATH.
            Environment.SetEnvironmentVariable("PATH", folder + Path.PathSeparator + path);
            try
            {
                return JObject.Parse(new RunScripts().StartScripts());
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }

        // A fake powershell in a temp folder, running the given sh lines whatever the script.
        static JObject StartWithFake(string body)
        {
            string dir = Path.Combine(Path.GetTempPath(), "pasd-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string fake = Path.Combine(dir, "powershell");
                File.WriteAllText(fake, "#!/bin/sh\n" + body + "\n");
                // Without the execute bit the fake cannot be started through PATH.
                Process.Start("chmod", "+x " + fake).WaitForExit(10000);
                return StartWith(dir);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        static string StandIn([CallerFilePath] string here = "")
        {
            return Path.Combine(Path.GetDirectoryName(here), "..", "stubs", "WindowsPowerShell");
        }

        [Fact]
        public void StartScripts_StandIn_ListsDrivesCpusAndApps()
        {
            JObject result = StartWith(StandIn());

            List<DriveInfomation> drives = result["drives"].ToObject<List<DriveInfomation>>();
            List<CPUInfomation> cpus = result["cpus"].ToObject<List<CPUInfomation>>();
            List<AppInventory> apps = result["apps"].ToObject<List<AppInventory>>();
            Assert.NotEmpty(drives);
            Assert.Equal("0", drives[0].index);
            Assert.NotEmpty(cpus);
            Assert.True(cpus[0].number_of_cores > 0);
            Assert.Equal("CPU0", cpus[0].device_id);
            Assert.Contains(apps, a => a.display_name == "dpkg" && a.display_version.Length > 0);
        }

        [Theory]
        [InlineData("{\"Index\": 3, \"NumberOfCores\": 4, \"MaxClockSpeed\": null}", 1)]
        [InlineData("[{\"Index\": 3, \"NumberOfCores\": 4, \"MaxClockSpeed\": null}, {\"Index\": 5}]", 2)]
        [InlineData("", 0)]
        public void StartScripts_ObjectArrayOrNothing_ReadIntoLists(string reply, int count)
        {
            // The quoted 'EOF' prints the reply as written; every script gets the same reply, so
            // all three lists share one count: one object gives one item, an array each of its
            // items, nothing an empty list.
            JObject result = StartWithFake("cat <<'EOF'\n" + reply + "\nEOF");

            List<DriveInfomation> drives = result["drives"].ToObject<List<DriveInfomation>>();
            List<CPUInfomation> cpus = result["cpus"].ToObject<List<CPUInfomation>>();
            Assert.Equal(count, drives.Count);
            Assert.Equal(count, cpus.Count);
            Assert.Equal(count, ((JArray)result["apps"]).Count);
            if (count > 0)
            {
                // Index 3 comes back as the string "3"; a missing status and a null MaxClockSpeed
                // come back null.
                Assert.Equal("3", drives[0].index);
                Assert.Null(drives[0].status);
                Assert.Equal(4u, cpus[0].number_of_cores);
                Assert.Null(cpus[0].max_clock_speed);
            }
        }

        [Theory]
        [InlineData("echo failed >&2; exit 1")]
        [InlineData("echo not json")]
        public void StartScripts_FailingScript_Throws(string body)
        {
            Assert.ThrowsAny<Exception>(() => StartWithFake(body));
        }
    }
}
