// Stand-in for System.Management (WMI, a Windows host facility; Mono's copy throws NotImplementedException).
// Only the members XMLWcfService's constructor calls. Class win32_processor has one instance whose
// ProcessorId is this machine's id in a stable form: the first 16 hex digits of /etc/machine-id.
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace System.Management
{
    public class SelectQuery
    {
        public SelectQuery(string className) { }
    }

    public class ManagementObjectSearcher
    {
        public ManagementObjectSearcher(SelectQuery query) { }
    }

    public class PropertyData
    {
        public PropertyData(object value) { Value = value; }
        public object Value { get; }
    }

    public class PropertyDataCollection
    {
        readonly Dictionary<string, PropertyData> items = new Dictionary<string, PropertyData>(StringComparer.OrdinalIgnoreCase);
        public void Add(string name, object value) { items[name] = new PropertyData(value); }
        public PropertyData this[string name] { get { return items[name]; } }
    }

    public class ManagementObject
    {
        public PropertyDataCollection Properties { get; } = new PropertyDataCollection();
    }

    public class ManagementObjectCollection : IEnumerable
    {
        readonly List<ManagementObject> items = new List<ManagementObject>();
        internal void Add(ManagementObject o) { items.Add(o); }
        public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
    }

    public class ManagementClass : ManagementObject
    {
        readonly string className;
        public ManagementClass(string path) { className = path; }

        public ManagementObjectCollection GetInstances()
        {
            var all = new ManagementObjectCollection();
            // Only win32_processor yields an instance. Any other class name gives an empty
            // collection here, where WMI reports an invalid class.
            if (string.Equals(className, "win32_processor", StringComparison.OrdinalIgnoreCase))
            {
                var cpu = new ManagementObject();
                string id = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : "";
                cpu.Properties.Add("ProcessorId", id.Substring(0, Math.Min(16, id.Length)).ToUpperInvariant());
                all.Add(cpu);
            }
            return all;
        }
    }
}
