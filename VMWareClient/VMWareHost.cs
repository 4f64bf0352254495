/*
 * Keeps a session with a vSphere SOAP endpoint and caches one host's hardware, load, health,
 * datastore and virtual machine figures for callers to read through properties. Connect builds the
 * service and reads the service content, Login opens a session, and each query calls QueryCheck,
 * builds a PropertyFilterSpec walking from the root folder and fetches it through
 * RetrieveProperties, which also stamps the last operation time. The variable query divides by
 * static hardware values, so it runs the static query first while CpuMhz is unset. Errors go into
 * the caller's log string, and timed-out web calls surface as TimeoutException.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Net;
using System.Net.Security;
using System.Security.Authentication;
using System.Threading;
using VMWareClient.Vim25Api; 

namespace VMWareClient
{
    public class VMWareHost
    {
        /// <summary>
        /// Paths fetched on every variable query; PopulateVariableHostInformation reads the quick
        /// stats, runtime and health entries, PopulateDatastoreInformation reads datastore, and
        /// paths without a matching case are passed over.
        /// </summary>
        private static readonly string[] VariableHostProperties = new string[]
        { 
            "summary",
            "summary.quickStats.overallCpuUsage",
            "summary.quickStats.overallMemoryUsage",
            "summary.quickStats.uptime",  
            "summary.runtime.bootTime",
            "summary.runtime.powerState",
            "summary.runtime.healthSystemRuntime",
            "datastore"
        };

        /// <summary>
        /// Paths fetched by the static query; PopulateStaticHostInformation turns them into the
        /// hardware, BIOS, system and name fields that the variable query later divides by.
        /// </summary>
        private static readonly string[] StaticHostProperties = new string[]
        {    
            "hardware.biosInfo.biosVersion",
            "hardware.biosInfo.releaseDate",
            "hardware.systemInfo",
            "name",
            "summary",
            "summary.hardware",
            "summary.hardware.cpuMhz",
            "summary.hardware.cpuModel",
            "summary.hardware.memorySize",
            "summary.hardware.numCpuCores",
            "summary.hardware.numCpuPkgs",
            "summary.hardware.numCpuThreads",
            "summary.hardware.numNics",
            "summary.runtime.bootTime",
            "vm"
        };

        /// <summary>
        /// Both query stamps start thirty days back, so before the first query the SecondsSince
        /// methods report at least 30 × 86,400 = 2,592,000 seconds.
        /// </summary>
        private DateTime lastStaticHostQueryTime = (DateTime.Now - new TimeSpan(30, 0, 0, 0));
        private DateTime lastVariableHostQueryTime = (DateTime.Now - new TimeSpan(30, 0, 0, 0));
        private DateTime createTime = DateTime.Now;

        private string _powerState = "";
        /// <summary>
        /// Public list, cleared and refilled on every variable query, so it holds only the stores
        /// read by the most recent query.
        /// </summary>
        public List<VMwareDatastore> _listDatastores = new List<VMwareDatastore>();
        private int? _cpuMhz;
        private string _cpuModel;
        private int? _memoryInstalledMB;
        private short? _cpuCoreCount;
        private short? _cpuPackageCount;
        private short? _cpuThreadCount;
        private int? _nicCount;
        private string _biosVersion;
        private DateTime? _biosReleaseDate;
        private DateTime? _bootTimeUTC;
        private const string _powerUnknown = "Unknown";


        /// <summary>
        /// These stay null until a variable query delivers the matching health array; they hold
        /// CPUHealthStatus, MemoryHealthStatus, StorageHealthStatus and NumericSensorStatus
        /// objects, and each is replaced only when its array is present, so an absent array leaves
        /// the earlier list in place.
        /// </summary>
        public List<object> _listCPUStatusInfo;
        public List<object> _listMemoryStatusInfo;
        public List<object> _listStorageStatusInfo;
        public List<object> _listNumericSensorStatus;


        private int? _cpuUsage;
        private int? _memoryUsageMB;
        private int? _upTime;
        private int? _cpuUsagePercentage;
        private int? _memoryUsagePercentage;
        private string _systemModel;
        private string _systemVendor;
        /// <summary>
        /// Credentials are kept after a successful Login so QueryCheck can log in again when the
        /// session goes stale; a failed login clears them.
        /// </summary>
        private string _password = "";
        private string _username = "";
        private string _name;
        private int? _virtualMachineCount;
        private int? _vmWareBuild;
        private string _vmWareProductName;
        private string _vmWareVersion;
        private int? _runningVirtualMachineCount;
        private VimService _service;
        private UserSession _session;
        private ServiceContent _sic;
        private ManagedObjectReference _svcRef;
        /// <summary>
        /// Set by a successful Login or RetrieveProperties; ConnectionState reports Stale once it
        /// is more than 30 minutes old.
        /// </summary>
        private DateTime _lastOperationTimeStamp;

        /// <summary>
        /// Builds a filter asking for the Datastore summary of the single datastore reference
        /// given, with no traversal beyond that object.
        /// </summary>
        private PropertyFilterSpec GetDatastoreQuery(ManagedObjectReference dsMor)
        {
            PropertySpec propertySpec = new PropertySpec { all = true, pathSet = new[] { "summary" }, type = "Datastore" };

            PropertySpec[] propertySpecArray = new[] { propertySpec };
            ObjectSpec objectSpec = new ObjectSpec { obj = dsMor, skip = true };

            ObjectSpec[] objectSpecArray = new[] { objectSpec };
            return new PropertyFilterSpec { propSet = propertySpecArray, objectSet = objectSpecArray };
        }


        /// <summary>
        /// Reads the datastore references held in the host's datastore property and queries each
        /// store separately, so a failing store is logged and skipped while the rest are still
        /// read. A timeout on any store aborts the loop with TimeoutException. Each store is
        /// appended to log as name free/capacity, e.g. "ds1 500/1000, ".
        /// </summary>
        private List<VMwareDatastore> GetDatastoreInformation(DynamicProperty dynamicProperty, string hostName, ref string log)
        {
            ManagedObjectReference[] dsMorArray = dynamicProperty.val as ManagedObjectReference[];
            VMwareDatastore[] dsArray = new VMwareDatastore[dsMorArray.Length];
            List<VMwareDatastore> list = new List<VMwareDatastore>();

            foreach (ManagedObjectReference dsMor in dsMorArray)
            {
                ManagedObjectReference dsMOR = new ManagedObjectReference
                                                   {
                                                       type = dsMor.type,
                                                       Value = dsMor.Value
                                                   };
                // A failed refresh is ignored; the summary is still fetched, possibly holding the
                // values the server had before.
                try
                {
                    _service.RefreshDatastore(dsMOR);
                }
                catch (Exception)
                {
                    
                }

                PropertyFilterSpec pfs = GetDatastoreQuery(dsMOR);

                ObjectContent[] oca = null;

                try
                {
                    // Going through RetrieveProperties means each datastore fetch also renews the
                    // idle timestamp.
                    oca = RetrieveProperties(new[] { pfs });

                    if (oca == null)
                    {
                        log += string.Format("\r\nGetDatastoreInformation got null properties for {0}", hostName);
                    }
                    else
                    {
                        log += string.Format("\r\nGetDatastoreInformation got {0} stores for {1}.  ", oca.Length, hostName);

                        for (int i = 0; i < oca.Length; i++)
                        {
                            // The filter asks only for summary, so the first property of each
                            // returned object is the DatastoreSummary.
                            DatastoreSummary summary = oca[i].propSet[0].val as DatastoreSummary;

                            list.Add(new VMwareDatastore
                                         {
                                             m_capacity = summary.capacity,
                                             m_name = summary.name,
                                             m_freeSpace = summary.freeSpace,
                                             m_host = hostName
                                         });

                            log += summary.name;
                            log += string.Format(" {0}/{1}, ", summary.freeSpace, summary.capacity);
                        }
                    }
                }
                catch (Exception e)
                {
                    log += string.Format("\r\nGetDatastoreInformation exception on {2}: {0} {1}", e.Message, e.StackTrace, hostName);
                    // The timeout is recognised by its message text and turned into
                    // TimeoutException so callers can tell it apart; every other error only goes
                    // to the log.
                    if (e.Message == "The operation has timed out")
                        throw new TimeoutException();
                }
            }
            
            return list;
        }

        /// <summary>
        /// Asks for the given HostSystem paths on every host reachable from the root folder through
        /// GetHostSystemTraversalSpec, skipping the root itself. An exception while building the
        /// spec yields null.
        /// </summary>
        private PropertyFilterSpec GetHostQuery(string[] propertyArray)
        {
            try
            {
                TraversalSpec rootFolderSpec = GetHostSystemTraversalSpec();
                PropertySpec hostSystemPropertySpec = new PropertySpec
                {
                    all = true,
                    pathSet = propertyArray,
                    type = "HostSystem"
                };

                PropertySpec[] propertySpecArray = new[] { hostSystemPropertySpec };
                ObjectSpec objectSpec = new ObjectSpec
                {
                    obj = _sic.rootFolder,
                    skip = true,
                    selectSet = new SelectionSpec[] { rootFolderSpec }
                };

                ObjectSpec[] objectSpecArray = new[] { objectSpec };
                return new PropertyFilterSpec { propSet = propertySpecArray, objectSet = objectSpecArray };
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Builds the recursive walk: the spec named VisitFolders follows a folder's childEntity,
        /// DataCenterToHostFolder enters a datacenter's hostFolder, and computeResourceToHostSystem
        /// goes from a compute resource to its hosts. Each SelectionSpec named VisitFolders refers
        /// back to the returned folder spec by name, which is how the property collector repeats
        /// the walk at every folder depth.
        /// </summary>
        private static TraversalSpec GetHostSystemTraversalSpec()
        {
            TraversalSpec hostSystemTraversalSpec = new TraversalSpec
            {
                name = "computeResourceToHostSystem",
                type = "ComputeResource",
                path = "host",
                skip = false
            };

            SelectionSpec visitFoldersSpec = new SelectionSpec {name = "VisitFolders"};

            SelectionSpec[] selectionSpecArray = new[] {visitFoldersSpec};

            hostSystemTraversalSpec.selectSet = selectionSpecArray;

            TraversalSpec dataCenterToHostFolderSpec = new TraversalSpec
            {
                name = "DataCenterToHostFolder",
                type = "Datacenter",
                path = "hostFolder",
                skip = false,
                selectSet = selectionSpecArray
            };

            TraversalSpec rootFolderSpec = new TraversalSpec { name = "VisitFolders", type = "Folder", path = "childEntity", skip = false };

            SelectionSpec[] rootFolderSpecSS = new[] { visitFoldersSpec, dataCenterToHostFolderSpec, hostSystemTraversalSpec };

            rootFolderSpec.selectSet = rootFolderSpecSS;

            return rootFolderSpec;
        }

        /// <summary>
        /// Refreshes load, runtime, health and datastore values and stamps
        /// lastVariableHostQueryTime only after everything succeeds. A null result is logged and
        /// raises InvalidOperationException; a WebException timeout becomes TimeoutException and
        /// other WebExceptions are rethrown unchanged.
        /// </summary>
        public void QueryVariableHostInformation(ref string log)
        {
            // CpuMhz is filled only by the static pass, so null here also means the core count and
            // installed memory used for the percentages are not loaded.
            if (_cpuMhz == null)
            {
                //First query nothing is populated yet, we must do a full query
                QueryStaticHostInformation(ref log);
            }

            // Throws unless the session is authenticated or was renewed after going stale.
            QueryCheck(ref log);

            PropertyFilterSpec pfs = this.GetHostQuery(VariableHostProperties);
            ObjectContent[] oca = null;

            try
            {
                oca = RetrieveProperties(new PropertyFilterSpec[] { pfs });
                if (oca == null)
                {
                    log += "\r\nQueryVariableHostInformation got null properties";
                    throw new InvalidOperationException("QueryVariableHostInformation got null properties");
                }
            }
            catch (System.Net.WebException e)
            {
                log += string.Format("\r\nQueryVariableHostInformation exception: {0} - {1}",  e.Message, e.StackTrace);
                if (e.Message == "The operation has timed out")
                    throw new TimeoutException();
                throw;
            }

            // Only the first returned HostSystem is read; any further objects in the result are
            // ignored.
            this.PopulateVariableHostInformation(oca[0], ref log);

            lastVariableHostQueryTime = DateTime.Now;
        }

        /// <summary>
        /// A failed query leaves the old stamp in place, so the value keeps growing until a query
        /// succeeds.
        /// </summary>
        public double SecondsSinceLastVariableHostQuery()
        {
            TimeSpan diff = (DateTime.Now - lastVariableHostQueryTime);
            return diff.TotalSeconds;
        }

        public double SecondsSinceLastStaticHostQuery()
        {
            TimeSpan diff = (DateTime.Now - lastStaticHostQueryTime);
            return diff.TotalSeconds;
        }

        /// <summary>
        /// Reads the first returned HostSystem into the static fields and stamps
        /// lastStaticHostQueryTime after success; a timeout becomes TimeoutException and other
        /// WebExceptions are rethrown, as in the variable query.
        /// </summary>
        public void QueryStaticHostInformation(ref string log)
        {
            QueryCheck(ref log);

            PropertyFilterSpec pfs = GetHostQuery(StaticHostProperties);
            ObjectContent[] oca = null;

            try
            {
                oca = RetrieveProperties(new[] { pfs });
            }
            catch (WebException e)
            {
                log += string.Format("\r\nQueryStaticHostInformation exception: {0} {1}", e.Message, e.StackTrace);
                if (e.Message == "The operation has timed out")
                    throw new TimeoutException();
                throw;
            }

            PopulateStaticHostInformation(oca[0], ref log);

            lastStaticHostQueryTime = DateTime.Now;
        }

        /// <summary>
        /// Walks the returned properties by path name and stores each recognised value. Boot time
        /// is written here as well as in the static pass, so whichever query ran last wins.
        /// </summary>
        private void PopulateVariableHostInformation(ObjectContent hostSystemContent, ref string log)
        {
            foreach (DynamicProperty dynamicProperty in hostSystemContent.propSet)
            {
                switch (dynamicProperty.name)
                {
                    case "summary.quickStats.overallCpuUsage":
                        _cpuUsage = (int)dynamicProperty.val;
                        break;

                    case "summary.quickStats.overallMemoryUsage":
                        _memoryUsageMB = (int)dynamicProperty.val;
                        break;

                    case "summary.runtime.bootTime":
                        // SpecifyKind labels the value as UTC without shifting its clock time.
                        _bootTimeUTC = DateTime.SpecifyKind((DateTime)dynamicProperty.val, DateTimeKind.Utc);
                        break;

                    case "summary.runtime.powerState":
                        // A null or empty state is recorded as Unknown, so PowerState is empty
                        // only before the first variable query.
                        if ((dynamicProperty.val != null) && (dynamicProperty.val.ToString() != ""))
                            _powerState = dynamicProperty.val.ToString();
                        else
                            _powerState = _powerUnknown;

                        break;

                    case "summary.quickStats.uptime":
                        _upTime = (int)dynamicProperty.val;
                        break;


                    case "summary.runtime.healthSystemRuntime":
                        // Health data replaces the cached health lists as a side effect and writes
                        // nothing to log.
                        GetHostHealthStatus(dynamicProperty);
                        break;

                }
            }
            
            // Datastores are re-read on every variable query, costing one refresh and one retrieve
            // call per store.
            _listDatastores.Clear();
            _listDatastores.AddRange(PopulateDatastoreInformation(hostSystemContent, _name, ref log));


            // Calculate time dependant values

            if (CpuUsage != null && CpuMhz != null && NumberOfCpuCores != null)
            {
                // Usage in MHz over total capacity, cores × MHz per core. Example: 4000 MHz used
                // on 4 cores at 2500 MHz gives 4000 / 10000 × 100 = 40. Stays unset until the
                // static core count and clock are loaded.
                _cpuUsagePercentage = (int)Math.Round(((CpuUsage.Value / ((double)NumberOfCpuCores.Value * CpuMhz.Value)) * 100.0));
            }

            if (MemoryUsageMB != null && MemoryInstalledMB != null)
            {
                // Example: 8192 MB used of 32768 MB installed gives 8192 / 32768 × 100 = 25.
                _memoryUsagePercentage = (int)Math.Round((MemoryUsageMB.Value / (double)MemoryInstalledMB.Value) * 100.0);
            }
        }

        /// <summary>
        /// Copies each recognised static property into its field; the hardware and summary cases do
        /// nothing, and the values come from the individual summary.hardware paths instead.
        /// </summary>
        private void PopulateStaticHostInformation(ObjectContent hostSystemContent, ref string log)
        {
            foreach (DynamicProperty dynamicProperty in hostSystemContent.propSet)
            {
                switch (dynamicProperty.name)
                {
                    case "hardware":
                        break;
                        
                    case "summary":
                        break;

                    case "name":
                        _name = dynamicProperty.val as string;
                        break;

                    case "hardware.biosInfo.biosVersion":
                        _biosVersion = dynamicProperty.val.ToString();
                        break;

                    case "hardware.biosInfo.releaseDate":
                        _biosReleaseDate = (DateTime)dynamicProperty.val;
                        break;

                    case "hardware.systemInfo":
                        {
                            HostSystemInfo hostSystemInfo = dynamicProperty.val as HostSystemInfo;

                            _systemVendor = hostSystemInfo.vendor;
                            _systemModel = hostSystemInfo.model;
                        }
                        break;

                    case "summary.runtime.bootTime":
                        _bootTimeUTC = DateTime.SpecifyKind((DateTime)dynamicProperty.val, DateTimeKind.Utc);
                        break;

                    case "summary.hardware.memorySize":
                        // The byte count arrives as a long; dividing twice by 1024 gives MB, e.g.
                        // 34,359,738,368 bytes becomes 32,768.
                        _memoryInstalledMB = (int)((long)dynamicProperty.val / 1024 / 1024);
                        break;

                    case "summary.hardware.cpuModel":
                        _cpuModel = dynamicProperty.val as string;
                        break;

                    case "summary.hardware.cpuMhz":
                        _cpuMhz = (int)dynamicProperty.val;
                        break;

                    case "summary.hardware.numCpuCores":
                        // The value is unboxed as short, so it must already be boxed as short or
                        // the cast throws InvalidCastException; the same holds for the package and
                        // thread counts.
                        _cpuCoreCount = (short)dynamicProperty.val;
                        break;

                    case "summary.hardware.numCpuPkgs":
                        _cpuPackageCount = (short)dynamicProperty.val;
                        break;

                    case "summary.hardware.numCpuThreads":
                        _cpuThreadCount = (short)dynamicProperty.val;
                        break;

                    case "summary.hardware.numNics":
                        _nicCount = (int)dynamicProperty.val;
                        break;
                }
            }
        }

        /// <summary>
        /// Returns the stores read for the datastore property; without that property the list is
        /// empty, and the caller then leaves the cached store list empty.
        /// </summary>
        private List<VMwareDatastore> PopulateDatastoreInformation(ObjectContent hostSystemContent, string hostName, ref string log)
        {
            List<VMwareDatastore> list = new List<VMwareDatastore>();

            foreach (DynamicProperty dynamicProperty in hostSystemContent.propSet)
            {
                switch (dynamicProperty.name)
                {
                    case "datastore":
                        list.AddRange(GetDatastoreInformation(dynamicProperty, hostName, ref log));
                        break;
                }
            }
            return list;
        }

        /// <summary>
        /// Counts virtual machines and running ones across everything reachable from the root
        /// folder. Unlike the host queries it stamps no query time; a null result is logged rather
        /// than thrown.
        /// </summary>
        public void QueryVirtualMachineInformation(ref string log)
        {
            QueryCheck(ref log);

            PropertyFilterSpec pfs = GetVMQuery();
            ObjectContent[] oca = null;

            try
            {
                oca = RetrieveProperties(new[] { pfs });
                if (oca == null)
                {
                    log += "\r\nQueryVirtualMachineInformation got null properties";
                }
            }
            catch (System.Net.WebException e)
            {
                log += string.Format("\r\nQueryVirtualMachineInformation exception: {0} {1}", e.Message, e.StackTrace);
                
                if (e.Message == "The operation has timed out")
                    throw new TimeoutException();
                throw;
            }

            // No result is a host without virtual machines.
            PopulateVirtualMachineInformation(oca ?? new ObjectContent[0], ref log);
        }

        /// <summary>
        /// Both counts are reset first, so each call reports only the latest result. Example: three
        /// machines powered on, off and suspended give VirtualMachineCount 3 and
        /// RunningVirtualMachineCount 1. A power state outside the three handled values throws
        /// ArgumentOutOfRangeException and leaves the counts partly tallied.
        /// </summary>
        private void PopulateVirtualMachineInformation(IEnumerable<ObjectContent> virtualMachineContent, ref string log)
        {
            _runningVirtualMachineCount = 0;
            _virtualMachineCount = 0;

            foreach (ObjectContent objectContent in virtualMachineContent)
            {
                _virtualMachineCount++;

                foreach (DynamicProperty dynamicProperty in objectContent.propSet)
                {
                    if (dynamicProperty.name == "runtime.powerState")
                    {
                        switch ((VirtualMachinePowerState)dynamicProperty.val)
                        {
                            case VirtualMachinePowerState.poweredOff:
                            case VirtualMachinePowerState.suspended:
                                break;

                            case VirtualMachinePowerState.poweredOn:
                                _runningVirtualMachineCount++;
                                break;

                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same folder recursion as the host walk, but entering each datacenter's vmFolder;
        /// machines are reached as childEntity entries of the folders visited.
        /// </summary>
        private static TraversalSpec GetVMTraversalSpec()
        {
            TraversalSpec datacenterToVmFolder = new TraversalSpec
            {
                name = "DataCenterToVMFolder",
                type = "Datacenter",
                path = "vmFolder",
                skip = false
            };

            SelectionSpec visitFolders = new SelectionSpec { name = "VisitFolders" };
            SelectionSpec[] selSpecArr = new[] { visitFolders };
            datacenterToVmFolder.selectSet = selSpecArr;

            TraversalSpec folderToVmFolders = new TraversalSpec
            {
                name = "VisitFolders",
                type = "Folder",
                path = "childEntity",
                skip = false
            };

            SelectionSpec[] fvs = new[] { visitFolders, datacenterToVmFolder };
            folderToVmFolders.selectSet = fvs;

            return folderToVmFolders;
        }

        /// <summary>
        /// Requests name and power state for every VirtualMachine under the root folder; an
        /// exception while building the spec yields null.
        /// </summary>
        private PropertyFilterSpec GetVMQuery()
        {
            try
            {
                TraversalSpec folderToVmFolders = GetVMTraversalSpec();
                PropertySpec virtualMachinePropertySpec = new PropertySpec
                {
                    all = true,
                    pathSet = new[] { "name", "runtime.powerState" },
                    type = "VirtualMachine"
                };

                PropertySpec[] propertySpecArray = new[] { virtualMachinePropertySpec };
                ObjectSpec objectSpec = new ObjectSpec
                {
                    obj = _sic.rootFolder,
                    skip = true,
                    selectSet = new SelectionSpec[] { folderToVmFolders }
                };

                ObjectSpec[] objectSpecArray = new[] { objectSpec };
                return new PropertyFilterSpec { propSet = propertySpecArray, objectSet = objectSpecArray };
            }
            catch (Exception)
            {
            }
            return null;
        }

        public DateTime CreatedTime()
        {
            return createTime;
        }

        public string CpuModel { get { return _cpuModel; } }
        public int? CpuMhz { get { return _cpuMhz; } }
        public int? MemoryInstalledMB { get { return _memoryInstalledMB; } }
        public short? NumberOfCpuCores { get { return _cpuCoreCount; } }
        public short? NumberOfCpuPackages { get { return _cpuPackageCount; } }
        public short? CpuThreadCount { get { return _cpuThreadCount; } }
        public int? NicCount { get { return _nicCount; } }
        public string BiosVersion { get { return _biosVersion; } }
        public DateTime? BiosReleaseDate { get { return _biosReleaseDate; } }
        public DateTime? BootTimeUTC { get { return _bootTimeUTC; } }
        public string PowerState { get { return _powerState; } }
        public int? CpuUsage { get { return _cpuUsage; } }
        public int? MemoryUsageMB { get { return _memoryUsageMB; } }
        public int? UpTime { get { return _upTime; } }
        public int? CpuUsagePercentage { get { return _cpuUsagePercentage; } }
        public int? MemoryUsagePercentage { get { return _memoryUsagePercentage; } }
        public string SystemVendor { get { return _systemVendor; } }
        public string SystemModel { get { return _systemModel; } }
        public string HostName { get { return _name; } }
        public int? VMWareBuild { get { return _vmWareBuild; } }
        public string VMWareProductName { get { return _vmWareProductName; } }
        public string VMWareVersion { get { return _vmWareVersion; } }
        public int? RunningVirtualMachineCount { get { return _runningVirtualMachineCount; } }
        public int? VirtualMachineCount { get { return _virtualMachineCount; } }

        /// <summary>
        /// Only stores the server name; Connect must run before Login or any query.
        /// </summary>
        public VMWareHost(string server)
        {
            Server = server;
        }

        /// <summary>
        /// Worked out on each read: Disconnected with no service reference, Connected after
        /// Connect, Authenticated after Login, and Stale when logged in but idle for over 30
        /// minutes. Example: last call at 10:00 and a read at 10:31 gives Stale.
        /// </summary>
        public ConnectionState ConnectionState
        {
            get
            {
                if (_svcRef != null && _session != null)
                {
                    if (_lastOperationTimeStamp.AddMinutes(30) < DateTime.Now)
                    {
                        return ConnectionState.Stale;
                    }
                    return ConnectionState.Authenticated;
                }
                return _svcRef != null ? ConnectionState.Connected : ConnectionState.Disconnected;
            }
        }

        public string Server
        {
            get; 
            private set;
        }

        /// <summary>
        /// Read by CertificateValidation at each handshake, so a change takes effect on later
        /// connections without reconnecting.
        /// </summary>
        public bool IgnoreCertificateErrors
        {
            get; 
            set;
        }

        /// <summary>
        /// When true, QueryCheck logs in again with the stored credentials on a stale connection
        /// instead of throwing at once.
        /// </summary>
        public bool AutomaticallyRefreshStaleConnection
        {
            get;
            set;
        }

        /// <summary>
        /// Reads product name and version from the service content's about info; a build string
        /// that is not an integer is stored as -1.
        /// </summary>
        private void PopulateStaticHostData()
        {
            _vmWareProductName = _sic.about.name;
            _vmWareVersion = _sic.about.version;

            int buildNumber;
            _vmWareBuild = int.TryParse(_sic.about.build, out buildNumber) ? buildNumber : -1; 
        }

        /// <summary>
        /// Runs both health extractors on the same healthSystemRuntime property; each one tests it
        /// for null on its own.
        /// </summary>
        private void GetHostHealthStatus(DynamicProperty healthSystemInfo)
        {
            GetHardwareStatus(healthSystemInfo);
            GetSystemStatus(healthSystemInfo);
        }

        private void GetSystemStatus(DynamicProperty healthSystemInfo)
        {
            if (healthSystemInfo != null)
            {
                HealthSystemRuntime info = (HealthSystemRuntime)(healthSystemInfo.val);
                if(info != null)
                {            
                    if (info.systemHealthInfo != null && info.systemHealthInfo.numericSensorInfo != null)
                    {                    
                        // A new sensor list is created only when sensor data is present, so a
                        // missing array keeps the previous list.
                        _listNumericSensorStatus = new List<System.Object>();
                        foreach (HostNumericSensorInfo numericSensorInfo in info.systemHealthInfo.numericSensorInfo)
                        {
                            NumericSensorStatus sensor_status = new NumericSensorStatus();

                            sensor_status.m_base_units = numericSensorInfo.baseUnits;
                            sensor_status.m_curr_reading = numericSensorInfo.currentReading;
                            sensor_status.m_status_key = numericSensorInfo.healthState.key;
                            sensor_status.m_name = numericSensorInfo.name;
                            sensor_status.m_rate_units = numericSensorInfo.rateUnits;
                            sensor_status.m_sensor_type = numericSensorInfo.sensorType;
                            sensor_status.m_unit_modifier = numericSensorInfo.unitModifier;

                            _listNumericSensorStatus.Add(sensor_status);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns the CPU, memory and storage element arrays into status objects holding name,
        /// status key and summary. Each list is rebuilt from scratch only when its array is
        /// present; a missing array leaves that list as it was, possibly null.
        /// </summary>
        private void GetHardwareStatus(DynamicProperty healthSystemInfo)
        {
            if (healthSystemInfo != null)
            {
                HealthSystemRuntime info = (HealthSystemRuntime)(healthSystemInfo.val);
                if ((info != null) && (info.hardwareStatusInfo != null))
                {
                    
                    if (info.hardwareStatusInfo.cpuStatusInfo != null)
                    {
                        _listCPUStatusInfo = new List<System.Object>();
                        foreach (HostHardwareElementInfo cpuStatusInfo in info.hardwareStatusInfo.cpuStatusInfo)
                        {
                            CPUHealthStatus cpu_status = new CPUHealthStatus();

                            cpu_status.m_name = cpuStatusInfo.name;
                            cpu_status.m_status_key = cpuStatusInfo.status.key;
                            cpu_status.m_status_summary = cpuStatusInfo.status.summary;
                            
                            _listCPUStatusInfo.Add(cpu_status);
                        }
                    }


                    if (info.hardwareStatusInfo.memoryStatusInfo != null)
                    {
                        _listMemoryStatusInfo = new List<System.Object>();
                        foreach (HostHardwareElementInfo memoryStatusInfo in info.hardwareStatusInfo.memoryStatusInfo)
                        {
                            MemoryHealthStatus memory_status = new MemoryHealthStatus();

                            memory_status.m_name = memoryStatusInfo.name;
                            memory_status.m_status_key = memoryStatusInfo.status.key;
                            memory_status.m_status_summary = memoryStatusInfo.status.summary;

                            _listMemoryStatusInfo.Add(memory_status);
                        }
                    }


                    if (info.hardwareStatusInfo.storageStatusInfo != null)
                    {
                        _listStorageStatusInfo = new List<System.Object>();
                        foreach (HostHardwareElementInfo storageStatusInfo in info.hardwareStatusInfo.storageStatusInfo)
                        {
                            StorageHealthStatus storage_status = new StorageHealthStatus();

                            storage_status.m_name = storageStatusInfo.name;
                            storage_status.m_status_key = storageStatusInfo.status.key;
                            storage_status.m_status_summary = storageStatusInfo.status.summary;

                            _listStorageStatusInfo.Add(storage_status);
                        }
                    }
                }
            }
        }

        public void Connect()
        {
            if (_service != null)
            {
                Disconnect();
            }

            // The cookie container carries the session cookie between requests, which ties later
            // calls to the Login session; Timeout is in milliseconds, so 90000 is 90 seconds.
            _service = new VimService
                           {
                               Url = "https://" + Server + "/sdk",
                               CookieContainer = new CookieContainer(),
                               Timeout = 90000
                           };

            // ServicePointManager's callback is process-wide, so the IgnoreCertificateErrors
            // setting of the host that connected last decides certificate checks for all HTTPS
            // calls in the process.
            ServicePointManager.ServerCertificateValidationCallback = CertificateValidation;

            // ServiceInstance is the fixed root reference from which the service content is read.
            _svcRef = new ManagedObjectReference
                          {
                              type = "ServiceInstance", 
                              Value = "ServiceInstance"
                          };

            try
            {
                _sic = _service.RetrieveServiceContent(_svcRef);
            }
            catch (AuthenticationException)
            {
                // Authentication failures are rethrown unchanged, and PopulateStaticHostData runs
                // only after a successful retrieval.
                throw;
            }

            PopulateStaticHostData();
        }

        /// <summary>
        /// Opens a session and records the credentials for later renewal. An InvalidLoginFault
        /// becomes AuthenticationException, any other SOAP fault returns false with the credentials
        /// cleared, and other exceptions are logged and rethrown. The log shows the username and
        /// the password length only.
        /// </summary>
        public bool Login(string username, string password, ref string log)
        {
            // Clearing first means a failed attempt leaves ConnectionState at Connected rather
            // than Authenticated.
            _session = null;
            try
            {
                _session = _service.Login(_sic.sessionManager, username, password, null);

                _username = username;
                _password = password;
                // Without this, a first login would read as Stale at once, because the default
                // timestamp is DateTime.MinValue.
                _lastOperationTimeStamp = DateTime.Now;

                log += string.Format("\r\nSuccessfully logged in with Username={0}, PWLen={1}", username, password.Length);

                return true;
            }
            catch (System.Web.Services.Protocols.SoapException ex)
            {
                _username = "";
                _password = "";

                log += string.Format("\r\nLogin exception.  Username={0}, PWLen={1}, Exception={2}\r\n{3}\r\n{4}", username, password.Length, ex.Message, ex.Detail, ex.StackTrace);
                // Only the name of the first detail element is checked to tell a rejected login
                // from other SOAP faults.
                if (ex.Detail.FirstChild.Name == "InvalidLoginFault")
                {
                    throw new AuthenticationException("Username or password incorrect.");
                }
            }
            catch (Exception ex)
            {
                _username = "";
                _password = "";
                
                log += string.Format("\r\nException logging in.  Username={0}, PWLen={1}, Exception={2}\r\n{3}", username, password.Length, ex.Message, ex.StackTrace);
                throw;
            }
            return false;
        }

        /// <summary>
        /// Run before each query. Authenticated passes; Stale passes only if automatic refresh is
        /// on, a username is stored and Login returns true, and otherwise throws
        /// InvalidOperationException; Connected and Disconnected always throw. A renewal attempt
        /// can also raise Login's AuthenticationException.
        /// </summary>
        private void QueryCheck(ref string log)
        {
            switch (ConnectionState)
            {
                case ConnectionState.Authenticated:
                    break;
                case ConnectionState.Stale:
                    bool loggedBackIn = false;
                    if( AutomaticallyRefreshStaleConnection )
                    {
                        // An empty username means credentials were never stored or were cleared by
                        // a failed login.
                        if( _username != "" )
                        {
                            log += "\r\nStale connection - logging in again";
                            loggedBackIn = this.Login(_username, _password, ref log);
                        }
                        else
                        {
                            log += "\r\nStale connection - don't have credentials to login again";
                        }
                    }

                    if (!loggedBackIn)
                        throw new InvalidOperationException("Connection stale - Information can only be queried when ConnectionState is authenticated");
                    break;
                default:
                    throw new InvalidOperationException(String.Format("Connection {0} - Information can only be queried when ConnectionState is authenticated", ConnectionState.ToString()));
            }
        }

        /// <summary>
        /// Asks the server to end the session, ignoring any error, and always drops the local
        /// session so ConnectionState falls back to Connected. Stored credentials are kept.
        /// </summary>
        public void Logout()
        {
            if (_session == null)
                return;

            try
            {
                _service.Logout(_sic.sessionManager);
            }
            catch
            {
            }
            finally
            {
                _session = null;
            }
        }

        /// <summary>
        /// Logs out, disposes the service and clears the references, after which ConnectionState
        /// reads Disconnected and Connect must run again before Login.
        /// </summary>
        public void Disconnect()
        {
            if (_service == null)
                return;
            Logout();
            _service.Dispose();
            _service = null;
            _sic = null;
            _svcRef = null;
        }

        /// <summary>
        /// Accepts the certificate when the TLS handshake found no policy errors, or in every case
        /// when IgnoreCertificateErrors is set.
        /// </summary>
        private bool CertificateValidation(object sender, X509Certificate cert, X509Chain chain,
                                           SslPolicyErrors errors)
        {
            return errors == SslPolicyErrors.None || IgnoreCertificateErrors;
        }

        /// <summary>
        /// Every property fetch passes through here; the time is stamped only after the call
        /// returns, so a failed call does not hold off the Stale state.
        /// </summary>
        private ObjectContent[] RetrieveProperties(PropertyFilterSpec[] propertyFilterSpecs)
        {
            ObjectContent[] objectContentArray = this._service.RetrieveProperties(this._sic.propertyCollector, propertyFilterSpecs);
            _lastOperationTimeStamp = DateTime.Now;
            return objectContentArray;
        }

        /// <summary>
        /// Registers a server-side filter for the given paths of one object type under the root
        /// folder, with all set to false, and returns its reference; any exception yields null.
        /// </summary>
        private ManagedObjectReference CreatePropertyFilter(string[] propertyArray, string objectType, TraversalSpec traversalSpec)
        {
            ManagedObjectReference managedObjectReference = null;

            try
            {
                PropertySpec propertySpec = new PropertySpec
                {
                    all = false,
                    pathSet = propertyArray,
                    type = objectType
                };

                PropertySpec[] propertySpecArray = new[] { propertySpec };
                ObjectSpec objectSpec = new ObjectSpec
                {
                    obj = _sic.rootFolder, 
                    skip = true, 
                    selectSet = new SelectionSpec[] {traversalSpec}
                };

                ObjectSpec[] objectSpecArray = new[] { objectSpec };
                PropertyFilterSpec propertyFilterSpec = new PropertyFilterSpec { propSet = propertySpecArray, objectSet = objectSpecArray };

                PropertyFilterSpec[] propFilterSpecArray = new[] { propertyFilterSpec };

                managedObjectReference = this._service.CreateFilter(this._sic.propertyCollector, propertyFilterSpec, false);
            }
            catch (Exception)
            {
            }
            return managedObjectReference;
        }

        /// <summary>
        /// Returns DestinationArray grown by the length of SourceArray with the source elements
        /// appended. Array.Resize allocates a new array, so the caller's array is left unchanged
        /// and the returned one must be used. Example: [a] with [b, c] gives [a, b, c]; an empty
        /// source returns the same array.
        /// </summary>
        private string[] MergeArray(string[] DestinationArray, string[] SourceArray)
        {
            var baseLen = DestinationArray.Length;

            if (SourceArray.Length > 0)
            {
                Array.Resize(ref DestinationArray, DestinationArray.Length + SourceArray.Length);
            }

            var srcLen = SourceArray.Length - 1;
            for (var i = 0; i <= srcLen; i++)
            {
                DestinationArray[baseLen + i] = SourceArray[i];
            }

            return DestinationArray;
        }
    }

}
