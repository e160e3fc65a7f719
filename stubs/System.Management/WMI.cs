// Stand-in for WMI (System.Management), for machines without it: Mono's own System.Management
// throws NotImplementedException in every member. It holds only the members that wp8svc calls.
// Its answers come from this machine: Win32_Processor.AddressWidth is this operating system's;
// the Win32_PnPEntity devices are the files in the folder that WMI_PNP_DEVICES names (none when
// it is unset), one device a file of Property=Value lines. A started event watcher looks at that
// folder once a second and raises __InstanceCreationEvent, __InstanceDeletionEvent or
// __InstanceModificationEvent (file added, removed, changed) with the device as TargetInstance.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace System.Management
{
    public enum TextFormat { Mof }

    public class ConnectionOptions { }

    public class ManagementScope
    {
        /// <summary>
        /// The path and options are ignored here, whereas System.Management uses the path to choose
        /// the WMI namespace it connects to.
        /// </summary>
        public ManagementScope(string path, ConnectionOptions options) { }
    }

    public class ObjectQuery
    {
        public ObjectQuery(string queryString) { QueryString = queryString; }

        public string QueryString { get; }
    }

    public class PropertyData
    {
        internal PropertyData(object value) { Value = value; }

        public object Value { get; }
    }

    public class PropertyDataCollection
    {
        readonly Dictionary<string, object> values;

        internal PropertyDataCollection(Dictionary<string, object> values) { this.values = values; }

        // A property that the instance holds no value for is null, as in WMI.
        public PropertyData this[string name] => new PropertyData(values.TryGetValue(name, out object value) ? value : null);
    }

    public class ManagementBaseObject
    {
        readonly string className;
        readonly Dictionary<string, object> values;

        internal ManagementBaseObject(string className, Dictionary<string, object> values)
        {
            this.className = className;
            this.values = values;
        }

        public PropertyDataCollection Properties => new PropertyDataCollection(values);

        /// <summary>
        /// A name the object lacks gives null here, whereas System.Management throws a
        /// ManagementException for a property the class does not define.
        /// </summary>
        public object this[string propertyName] => Properties[propertyName].Value;

        public string GetText(TextFormat format) => "\n" + Mof() + ";\n";

        string Mof()
        {
            StringBuilder mof = new StringBuilder("instance of " + className + "\n{\n");
            foreach (var property in values)
            {
                object v = property.Value;
                string text = v is ManagementBaseObject o ? o.Mof()
                    : v is string s ? "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"" : v.ToString();
                mof.Append("\t" + property.Key + " = " + text + ";\n");
            }
            return mof.Append("}").ToString();
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(string className, Dictionary<string, object> values) : base(className, values) { }
    }

    public class ManagementObjectSearcher
    {
        readonly string query;

        public ManagementObjectSearcher(string queryString) { query = queryString; }

        /// <summary>
        /// The scope is dropped here, so only the query text decides the result.
        /// </summary>
        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query) : this(query.QueryString) { }

        public IEnumerable<ManagementObject> Get()
        {
            string className = Regex.Match(query, @"\bfrom\s+(\w+)", RegexOptions.IgnoreCase).Groups[1].Value;
            if ("Win32_Processor".Equals(className, StringComparison.OrdinalIgnoreCase))
            {
                ushort width = (ushort)(Environment.Is64BitOperatingSystem ? 64 : 32);
                // Only AddressWidth is filled here, whereas real Win32_Processor instances carry
                // many more properties. Those properties read as null in this stub.
                return new[] { new ManagementObject("Win32_Processor", new Dictionary<string, object> { { "AddressWidth", width } }) };
            }
            if ("Win32_PnPEntity".Equals(className, StringComparison.OrdinalIgnoreCase))
            {
                return Devices.Present().Values.ToList();
            }
            throw new NotSupportedException("The WMI stand-in has no class " + className);
        }
    }

    static class Devices
    {
        // file -> device, as the folder holds them now
        internal static Dictionary<string, ManagementObject> Present()
        {
            var devices = new Dictionary<string, ManagementObject>();
            string folder = Environment.GetEnvironmentVariable("WMI_PNP_DEVICES");
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            {
                return devices;
            }
            foreach (string file in Directory.GetFiles(folder))
            {
                var values = new Dictionary<string, object>();
                try
                {
                    foreach (string line in File.ReadAllLines(file))
                    {
                        int eq = line.IndexOf('=');
                        if (eq > 0)
                        {
                            values[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                        }
                    }
                }
                catch (IOException)
                {
                    continue; // removed while it was read
                }
                devices[file] = new ManagementObject("Win32_PnPEntity", values);
            }
            return devices;
        }
    }

    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

    public class EventArrivedEventArgs : EventArgs
    {
        internal EventArrivedEventArgs(ManagementBaseObject newEvent) { NewEvent = newEvent; }

        public ManagementBaseObject NewEvent { get; }
    }

    // Watches the Win32_PnPEntity devices, whatever instance event query it is given.
    public class ManagementEventWatcher
    {
        /// <summary>
        /// The query is ignored here, whereas System.Management subscribes to exactly the events
        /// the query selects.
        /// </summary>
        public ManagementEventWatcher(string query) { }

        public event EventArrivedEventHandler EventArrived;

        public void Start()
        {
            var before = Devices.Present();
            new Thread(() =>
            {
                while (true)
                {
                    Thread.Sleep(1000);
                    var now = Devices.Present();
                    foreach (var device in now)
                    {
                        if (!before.TryGetValue(device.Key, out ManagementObject old))
                        {
                            Raise("__InstanceCreationEvent", device.Value);
                        }
                        else if (old.GetText(TextFormat.Mof) != device.Value.GetText(TextFormat.Mof))
                        {
                            Raise("__InstanceModificationEvent", device.Value);
                        }
                    }
                    foreach (var device in before.Where(d => !now.ContainsKey(d.Key)))
                    {
                        Raise("__InstanceDeletionEvent", device.Value);
                    }
                    before = now;
                }
            }) { IsBackground = true }.Start();
        }

        void Raise(string eventClass, ManagementBaseObject device)
        {
            // The event holds only TargetInstance, whereas a real modification event also carries
            // PreviousInstance and each real event carries TIME_CREATED.
            var instanceEvent = new ManagementBaseObject(eventClass, new Dictionary<string, object> { { "TargetInstance", device } });
            try
            {
                EventArrived?.Invoke(this, new EventArrivedEventArgs(instanceEvent));
            }
            catch (Exception)
            {
                // a handler's fault does not stop the watcher
            }
        }
    }
}
