// Stands in for the VMware vSphere web-service client (VimService) and the ESX host it talks to.
// The host is the description file <folder>/<server>.xml, <server> being the host name in Url (https://<server>/sdk)
// and <folder> the environment variable VIM25API_HOSTS, else the hosts folder beside this assembly (copied there from stubs/Vim25Api/hosts).
// Its inventory is that of a standalone host: root folder -> datacenter -> host folder -> compute resource -> host,
// datacenter -> vm folder -> virtual machines; the host's "datastore" and "vm" list its datastores and virtual machines.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.Linq;

namespace VMWareClient.Vim25Api
{
    public class VimService : Component
    {
        private class Entity
        {
            public ManagedObjectReference Ref;
            public Dictionary<string, object> Props = new Dictionary<string, object>();
        }

        private UserSession _session;
        private int _filterCount;

        public string Url { get; set; }
        public CookieContainer CookieContainer { get; set; }
        /// <summary>
        /// Timeout and CookieContainer are never read in this stub; the real client applies them to
        /// each call.
        /// </summary>
        public int Timeout { get; set; }

        public ServiceContent RetrieveServiceContent(ManagedObjectReference serviceInstance)
        {
            XElement about = Host().Element("about");
            return new ServiceContent
            {
                about = new AboutInfo { name = (string)about.Attribute("name"), version = (string)about.Attribute("version"), build = (string)about.Attribute("build") },
                rootFolder = Ref("Folder", "root-folder"),
                propertyCollector = Ref("PropertyCollector", "property-collector"),
                sessionManager = Ref("SessionManager", "session-manager")
            };
        }

        /// <summary>
        /// The locale is ignored here, while vSphere sets it on the new session.
        /// </summary>
        public UserSession Login(ManagedObjectReference sessionManager, string userName, string password, string locale)
        {
            if (!Host().Elements("login").Any(l => (string)l.Attribute("user") == userName && (string)l.Attribute("password") == password))
                throw Fault("InvalidLoginFault", "Incorrect user name or password.");
            _session = new UserSession { key = Guid.NewGuid().ToString(), userName = userName };
            return _session;
        }

        public void Logout(ManagedObjectReference sessionManager)
        {
            CheckSession();
            _session = null;
        }

        /// <summary>
        /// This stub only checks the session and that the datastore exists; vSphere also refreshes
        /// the datastore's free space and capacity.
        /// </summary>
        public void RefreshDatastore(ManagedObjectReference datastore)
        {
            Find(Inventory(), datastore);
        }

        /// <summary>
        /// The spec and partialUpdates are ignored and no filter is kept, so no updates ever come,
        /// unlike vSphere, whose filters feed WaitForUpdates.
        /// </summary>
        public ManagedObjectReference CreateFilter(ManagedObjectReference propertyCollector, PropertyFilterSpec spec, bool partialUpdates)
        {
            CheckSession();
            return Ref("PropertyFilter", "filter-" + ++_filterCount);
        }

        public ObjectContent[] RetrieveProperties(ManagedObjectReference propertyCollector, PropertyFilterSpec[] specSet)
        {
            Dictionary<string, Entity> inventory = Inventory();
            List<ObjectContent> found = new List<ObjectContent>();
            foreach (PropertyFilterSpec spec in specSet)
            {
                List<Entity> objects = new List<Entity>();
                foreach (ObjectSpec objectSpec in spec.objectSet)
                {
                    Entity start = Find(inventory, objectSpec.obj);
                    // an object spec that selects nothing further reports its own object (the datastore query sets skip without a selectSet)
                    if (!objectSpec.skip || objectSpec.selectSet == null)
                        objects.Add(start);
                    Select(inventory, start, objectSpec.selectSet, Named(objectSpec.selectSet, new Dictionary<string, TraversalSpec>()), objects);
                }
                foreach (Entity entity in objects.Distinct())
                {
                    PropertySpec propertySpec = spec.propSet.FirstOrDefault(p => p.type == entity.Ref.type);
                    if (propertySpec != null)
                        found.Add(new ObjectContent { obj = entity.Ref, propSet = entity.Props.Where(p => propertySpec.all || propertySpec.pathSet.Contains(p.Key)).Select(p => new DynamicProperty { name = p.Key, val = p.Value }).ToArray() });
                }
            }
            return found.Count == 0 ? null : found.ToArray();
        }

        private static Dictionary<string, TraversalSpec> Named(SelectionSpec[] selectSet, Dictionary<string, TraversalSpec> named)
        {
            foreach (TraversalSpec traversal in (selectSet ?? new SelectionSpec[0]).OfType<TraversalSpec>())
            {
                if (traversal.name != null && named.ContainsKey(traversal.name))
                    continue;
                if (traversal.name != null)
                    named[traversal.name] = traversal;
                Named(traversal.selectSet, named);
            }
            return named;
        }

        private static void Select(Dictionary<string, Entity> inventory, Entity from, SelectionSpec[] selectSet, Dictionary<string, TraversalSpec> named, List<Entity> objects)
        {
            foreach (SelectionSpec selection in selectSet ?? new SelectionSpec[0])
            {
                TraversalSpec traversal = selection as TraversalSpec ?? (named.ContainsKey(selection.name) ? named[selection.name] : null);
                object next;
                if (traversal == null || traversal.type != from.Ref.type || !from.Props.TryGetValue(traversal.path, out next))
                    continue;
                foreach (ManagedObjectReference reference in next as ManagedObjectReference[] ?? new[] { (ManagedObjectReference)next })
                {
                    Entity entity = Find(inventory, reference);
                    if (!traversal.skip)
                        objects.Add(entity);
                    Select(inventory, entity, traversal.selectSet, named, objects);
                }
            }
        }

        private Dictionary<string, Entity> Inventory()
        {
            CheckSession();
            XElement host = Host();
            Dictionary<string, Entity> inventory = new Dictionary<string, Entity>();
            ManagedObjectReference[] datastores = host.Elements("datastore").Select((d, i) => Add(inventory, "Datastore", "datastore-" + i, "summary",
                new DatastoreSummary { name = (string)d.Attribute("name"), capacity = (long)d.Attribute("capacity"), freeSpace = (long)d.Attribute("freeSpace") })).ToArray();
            ManagedObjectReference[] vms = host.Elements("vm").Select((v, i) => Add(inventory, "VirtualMachine", "vm-" + i, "name", (string)v.Attribute("name"),
                "runtime.powerState", Enum.Parse(typeof(VirtualMachinePowerState), (string)v.Attribute("powerState")))).ToArray();
            ManagedObjectReference hostSystem = Add(inventory, "HostSystem", "host", "datastore", datastores, "vm", vms);
            foreach (XElement property in host.Element("hostSystem").Elements())
                inventory["HostSystem:host"].Props[(string)property.Attribute("path")] = Value(property);
            ManagedObjectReference hostFolder = Add(inventory, "Folder", "host-folder", "childEntity", new[] { Add(inventory, "ComputeResource", "compute-resource", "host", new[] { hostSystem }) });
            ManagedObjectReference datacenter = Add(inventory, "Datacenter", "datacenter", "hostFolder", hostFolder, "vmFolder", Add(inventory, "Folder", "vm-folder", "childEntity", vms));
            Add(inventory, "Folder", "root-folder", "childEntity", new[] { datacenter });
            return inventory;
        }

        private static object Value(XElement property)
        {
            switch (property.Name.LocalName)
            {
                case "int":
                    return (int)property;
                case "short":
                    return short.Parse(property.Value);
                case "long":
                    return (long)property;
                case "dateTime":
                    return (DateTime)property;
                case "systemInfo":
                    return new HostSystemInfo { vendor = (string)property.Attribute("vendor"), model = (string)property.Attribute("model") };
                case "healthSystemRuntime":
                    return new HealthSystemRuntime
                    {
                        hardwareStatusInfo = new HostHardwareStatusInfo { cpuStatusInfo = Elements(property, "cpu"), memoryStatusInfo = Elements(property, "memory"), storageStatusInfo = Elements(property, "storage") },
                        systemHealthInfo = new HostSystemHealthInfo
                        {
                            numericSensorInfo = property.Elements("sensor").Select(s => new HostNumericSensorInfo
                            {
                                name = (string)s.Attribute("name"),
                                healthState = new ElementDescription { key = (string)s.Attribute("healthState") },
                                currentReading = (long)s.Attribute("currentReading"),
                                unitModifier = (int)s.Attribute("unitModifier"),
                                baseUnits = (string)s.Attribute("baseUnits"),
                                rateUnits = (string)s.Attribute("rateUnits"),
                                sensorType = (string)s.Attribute("sensorType")
                            }).ToArray()
                        }
                    };
                default:
                    return property.Value;
            }
        }

        private static HostHardwareElementInfo[] Elements(XElement health, string kind)
        {
            return health.Elements(kind).Select(e => new HostHardwareElementInfo { name = (string)e.Attribute("name"), status = new ElementDescription { key = (string)e.Attribute("status"), summary = (string)e.Attribute("summary") } }).ToArray();
        }

        private static ManagedObjectReference Add(Dictionary<string, Entity> inventory, string type, string value, params object[] properties)
        {
            Entity entity = new Entity { Ref = Ref(type, value) };
            for (int i = 0; i < properties.Length; i += 2)
                entity.Props[(string)properties[i]] = properties[i + 1];
            inventory[type + ":" + value] = entity;
            return entity.Ref;
        }

        private static Entity Find(Dictionary<string, Entity> inventory, ManagedObjectReference reference)
        {
            Entity entity;
            if (reference == null || !inventory.TryGetValue(reference.type + ":" + reference.Value, out entity))
                throw Fault("ManagedObjectNotFoundFault", "The object is not on this host.");
            return entity;
        }

        private static ManagedObjectReference Ref(string type, string value)
        {
            return new ManagedObjectReference { type = type, Value = value };
        }

        private XElement Host()
        {
            string server = new Uri(Url).Host;
            string folder = Environment.GetEnvironmentVariable("VIM25API_HOSTS") ?? Path.Combine(Path.GetDirectoryName(typeof(VimService).Assembly.Location), "hosts");
            string file = Path.Combine(folder, server + ".xml");
            if (!File.Exists(file))
                throw new WebException(string.Format("The remote name could not be resolved: '{0}'", server), WebExceptionStatus.NameResolutionFailure);
            return XDocument.Load(file).Root;
        }

        private void CheckSession()
        {
            if (_session == null)
                throw Fault("NotAuthenticatedFault", "The session is not authenticated.");
        }

        private static SoapException Fault(string fault, string message)
        {
            XmlDocument doc = new XmlDocument();
            XmlNode detail = doc.CreateNode(XmlNodeType.Element, SoapException.DetailElementName.Name, SoapException.DetailElementName.Namespace);
            detail.AppendChild(doc.CreateElement(fault, "urn:vim25"));
            return new SoapException(message, SoapException.ServerFaultCode, null, detail);
        }
    }
}
