// Stands in for the data objects of the VMware vSphere web-service API (vim25) that VMWareHost uses.

namespace VMWareClient.Vim25Api
{
    public class ManagedObjectReference
    {
        public string type;
        public string Value;
    }

    /// <summary>
    /// Only name, version and build are declared; the vim25 AboutInfo also carries fullName,
    /// apiVersion and other fields.
    /// </summary>
    public class AboutInfo
    {
        public string name;
        public string version;
        public string build;
    }

    public class ServiceContent
    {
        public AboutInfo about;
        public ManagedObjectReference rootFolder;
        public ManagedObjectReference propertyCollector;
        public ManagedObjectReference sessionManager;
    }

    public class UserSession
    {
        public string key;
        public string userName;
    }

    public class PropertyFilterSpec
    {
        public PropertySpec[] propSet;
        public ObjectSpec[] objectSet;
    }

    public class PropertySpec
    {
        public string type;
        public bool all;
        public string[] pathSet;
    }

    public class ObjectSpec
    {
        public ManagedObjectReference obj;
        public bool skip;
        public SelectionSpec[] selectSet;
    }

    public class SelectionSpec
    {
        public string name;
    }

    public class TraversalSpec : SelectionSpec
    {
        public string type;
        public string path;
        public bool skip;
        public SelectionSpec[] selectSet;
    }

    public class ObjectContent
    {
        public ManagedObjectReference obj;
        public DynamicProperty[] propSet;
    }

    public class DynamicProperty
    {
        public string name;
        public object val;
    }

    public class DatastoreSummary
    {
        public string name;
        public long capacity;
        public long freeSpace;
    }

    public class HostSystemInfo
    {
        public string vendor;
        public string model;
    }

    public class ElementDescription
    {
        public string key;
        public string summary;
    }

    public class HostHardwareElementInfo
    {
        public string name;
        public ElementDescription status;
    }

    public class HostNumericSensorInfo
    {
        public string name;
        public ElementDescription healthState;
        public long currentReading;
        public int unitModifier;
        public string baseUnits;
        public string rateUnits;
        public string sensorType;
    }

    public class HostSystemHealthInfo
    {
        public HostNumericSensorInfo[] numericSensorInfo;
    }

    public class HostHardwareStatusInfo
    {
        public HostHardwareElementInfo[] memoryStatusInfo;
        public HostHardwareElementInfo[] cpuStatusInfo;
        public HostHardwareElementInfo[] storageStatusInfo;
    }

    public class HealthSystemRuntime
    {
        public HostSystemHealthInfo systemHealthInfo;
        public HostHardwareStatusInfo hardwareStatusInfo;
    }

    public enum VirtualMachinePowerState
    {
        poweredOff,
        poweredOn,
        suspended
    }
}
