// Tests of the ESX client (VMWareClient) through the Vim25Api stand-in and a host file written to a temp folder.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Authentication;
using VMWareClient;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Every test gets its own temp folder and points VIM25API_HOSTS at it. The variable is
    /// process-wide, so any code reading it while these tests run sees this folder.
    /// </summary>
    public class VMWareClientTests : IDisposable
    {
        /// <summary>
        /// The numbers are picked so derived values can be checked by hand. memorySize 8589934592
        /// bytes / 1048576 = 8192 MB. cpuMhz 2000 x 4 cores = 8000 MHz of capacity.
        /// </summary>
        const string HostXml = @"<host><about name='ESX test' version='7.0.3' build='4242' /><login user='admin' password='secret' />
<hostSystem><string path='name'>esx-t1.lab</string><string path='hardware.biosInfo.biosVersion'>B1</string>
<dateTime path='hardware.biosInfo.releaseDate'>2021-02-03T00:00:00</dateTime><systemInfo path='hardware.systemInfo' vendor='V' model='M' />
<int path='summary.hardware.cpuMhz'>2000</int><string path='summary.hardware.cpuModel'>C</string><long path='summary.hardware.memorySize'>8589934592</long>
<short path='summary.hardware.numCpuCores'>4</short><short path='summary.hardware.numCpuPkgs'>1</short><short path='summary.hardware.numCpuThreads'>8</short>
<int path='summary.hardware.numNics'>2</int><dateTime path='summary.runtime.bootTime'>2024-01-02T03:04:05Z</dateTime>
<string path='summary.runtime.powerState'>poweredOn</string><int path='summary.quickStats.overallCpuUsage'>2100</int>
<int path='summary.quickStats.overallMemoryUsage'>6000</int><int path='summary.quickStats.uptime'>99</int>
<healthSystemRuntime path='summary.runtime.healthSystemRuntime'><cpu name='P1' status='green' summary='ok' /><memory name='D1' status='yellow' summary='warn' />
<storage name='Disk 2: Unconfigured Disk: Disk Error' status='red' summary='bad' />
<sensor name='Fan' healthState='green' currentReading='5400' unitModifier='-2' baseUnits='RPM' rateUnits='' sensorType='fan' /></healthSystemRuntime></hostSystem>
<datastore name='ds1' capacity='1000' freeSpace='250' /><datastore name='ds2' capacity='4000' freeSpace='10' />
<vm name='a' powerState='poweredOn' /><vm name='b' powerState='suspended' /><vm name='c' powerState='poweredOff' /></host>";

        /// <summary>
        /// The Guid keeps concurrent runs from sharing or deleting each other's folder.
        /// </summary>
        readonly string m_dir = Path.Combine(Path.GetTempPath(), "vmwc-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Saved so Dispose can put the variable back. If it was unset, this is null, and setting
        /// null removes it again.
        /// </summary>
        readonly string m_oldHosts = Environment.GetEnvironmentVariable("VIM25API_HOSTS");
        string m_log = "";

        public VMWareClientTests()
        {
            Directory.CreateDirectory(m_dir);
            // The file is named after the server given to VMWareHost. The tests pair esx-t1 and
            // esx-t2 with these file names.
            File.WriteAllText(Path.Combine(m_dir, "esx-t1.xml"), HostXml);
            Environment.SetEnvironmentVariable("VIM25API_HOSTS", m_dir);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("VIM25API_HOSTS", m_oldHosts);
            // The delete is recursive because VirtualMachinesCountedByPowerState adds esx-t2.xml
            // to the folder.
            Directory.Delete(m_dir, true);
        }

        /// <summary>
        /// When login is asked for, it is asserted, so a rejected login fails here and not later in
        /// a query.
        /// </summary>
        VMWareHost Connected(bool login)
        {
            VMWareHost host = new VMWareHost("esx-t1");
            host.Connect();
            if (login)
                Assert.True(host.Login("admin", "secret", ref m_log));
            return host;
        }

        [Fact]
        public void ConnectReadsProductInfo()
        {
            VMWareHost host = Connected(false);
            Assert.Equal(ConnectionState.Connected, host.ConnectionState);
            // Assert.Equal on object arrays compares boxed values with Equals, so each expected
            // value must have the property's exact type (int 4242, not long).
            Assert.Equal(new object[] { "ESX test", "7.0.3", 4242 }, new object[] { host.VMWareProductName, host.VMWareVersion, host.VMWareBuild });
        }

        [Fact]
        public void LoginThenStaticInformation()
        {
            VMWareHost host = Connected(true);
            Assert.Equal(ConnectionState.Authenticated, host.ConnectionState);
            host.QueryStaticHostInformation(ref m_log);
            // MemoryInstalledMB is 8589934592 / 1048576 = 8192. DateTime equality compares ticks
            // only, so the Z on bootTime and the Kind of either side do not matter.
            Assert.Equal(new object[] { "esx-t1.lab", 2000, "C", 8192, (short)4, (short)1, (short)8, 2, "B1", new DateTime(2021, 2, 3), "V", "M", new DateTime(2024, 1, 2, 3, 4, 5) },
                new object[] { host.HostName, host.CpuMhz, host.CpuModel, host.MemoryInstalledMB, host.NumberOfCpuCores, host.NumberOfCpuPackages, host.CpuThreadCount,
                    host.NicCount, host.BiosVersion, host.BiosReleaseDate, host.SystemVendor, host.SystemModel, host.BootTimeUTC });
        }

        [Fact]
        public void VariableInformationComputesPercentagesAndReadsDatastores()
        {
            VMWareHost host = Connected(true);
            host.QueryVariableHostInformation(ref m_log);
            // 2100 MHz of 4 cores x 2000 MHz; 6000 MB of 8192 MB
            Assert.Equal(new object[] { 26, 73, "poweredOn", 99 }, new object[] { host.CpuUsagePercentage, host.MemoryUsagePercentage, host.PowerState, host.UpTime });
            // Datastores stay in document order. Each one carries the hostSystem name esx-t1.lab,
            // not the server name esx-t1.
            Assert.Equal(new[] { "esx-t1.lab ds1 250/1000", "esx-t1.lab ds2 10/4000" },
                host._listDatastores.Select(d => string.Format("{0} {1} {2}/{3}", d.m_host, d.m_name, d.m_freeSpace, d.m_capacity)));
        }

        [Fact]
        public void VirtualMachinesCountedByPowerState()
        {
            VMWareHost host = Connected(true);
            host.QueryVirtualMachineInformation(ref m_log);
            Assert.Equal(3, host.VirtualMachineCount);
            Assert.Equal(1, host.RunningVirtualMachineCount);
            // The host XML is cut at the first <vm, so esx-t2 has no vm elements at all. A count
            // of zero must come out rather than an error.
            File.WriteAllText(Path.Combine(m_dir, "esx-t2.xml"), HostXml.Substring(0, HostXml.IndexOf("<vm ")) + "</host>");
            VMWareHost empty = new VMWareHost("esx-t2");
            empty.Connect();
            Assert.True(empty.Login("admin", "secret", ref m_log));
            empty.QueryVirtualMachineInformation(ref m_log);
            Assert.Equal(0, empty.VirtualMachineCount);
        }

        [Fact]
        public void HealthListsFromHealthSystemRuntime()
        {
            VMWareHost host = Connected(true);
            host.QueryVariableHostInformation(ref m_log);
            // Assert.Single fails on zero items or more than one, and returns the item for the
            // casts.
            CPUHealthStatus cpu = (CPUHealthStatus)Assert.Single(host._listCPUStatusInfo);
            MemoryHealthStatus memory = (MemoryHealthStatus)Assert.Single(host._listMemoryStatusInfo);
            StorageHealthStatus storage = (StorageHealthStatus)Assert.Single(host._listStorageStatusInfo);
            NumericSensorStatus sensor = (NumericSensorStatus)Assert.Single(host._listNumericSensorStatus);
            // The storage name contains colons and is kept whole.
            Assert.Equal(new[] { "P1", "green", "ok", "D1", "yellow", "warn", "Disk 2: Unconfigured Disk: Disk Error", "red", "bad" },
                new[] { cpu.m_name, cpu.m_status_key, cpu.m_status_summary, memory.m_name, memory.m_status_key, memory.m_status_summary, storage.m_name, storage.m_status_key, storage.m_status_summary });
            // unitModifier -2 is stored as given and not applied to the reading, which stays 5400.
            // The empty rateUnits stays "" and does not become null.
            Assert.Equal(new object[] { "Fan", "green", 5400L, -2, "RPM", "", "fan" },
                new object[] { sensor.m_name, sensor.m_status_key, sensor.m_curr_reading, sensor.m_unit_modifier, sensor.m_base_units, sensor.m_rate_units, sensor.m_sensor_type });
        }

        [Fact]
        public void WrongPasswordIsAuthenticationException()
        {
            VMWareHost host = Connected(false);
            // A rejected password throws instead of returning false. The connection state does not
            // fall back or move forward.
            Assert.Throws<AuthenticationException>(() => host.Login("admin", "wrong", ref m_log));
            Assert.Equal(ConnectionState.Connected, host.ConnectionState);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void QueryWhileNotLoggedInIsRefused(bool loginThenLogout)
        {
            // This covers both a session that never logged in and one that logged out.
            VMWareHost host = Connected(loginThenLogout);
            if (loginThenLogout)
                host.Logout();
            Assert.Throws<InvalidOperationException>(() => host.QueryStaticHostInformation(ref m_log));
        }

        [Fact]
        public void UnknownServerIsConnectionFailure()
        {
            // An unknown server fails at Connect.
            Assert.Throws<WebException>(() => new VMWareHost("no-such-esx").Connect());
        }
    }
}
