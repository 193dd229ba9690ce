// Stand-in for System.Management (WMI) on machines without Windows: answers the queries that
// MainForm makes from wmi.xml in the host folder (see HostFolder.cs). On Windows the real
// System.Management is used instead.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using HardwareDiag.Stubs;

namespace System.Management
{
    internal class ManagementObjectSearcher : IDisposable
    {
        // {Class.Key='value'} with \\ and \' escaped inside the value
        private const string PATH = @"(\w+)\.(\w+)='((?:[^'\\]|\\.)*)'";

        private readonly string scope;
        private readonly string query;

        public ManagementObjectSearcher(string query) : this(@"root\cimv2", query) { }

        public ManagementObjectSearcher(string scope, string query)
        {
            this.scope = scope;
            this.query = query;
        }

        public ManagementObjectCollection Get()
        {
            XElement ns = XDocument.Load(HostFolder.PathOf("wmi.xml")).Root.Elements("namespace")
                .FirstOrDefault(n => string.Equals((string)n.Attribute("name"), scope, StringComparison.OrdinalIgnoreCase));
            // An unknown namespace or an unsupported query gives InvalidOperationException, where
            // the real searcher throws ManagementException.
            if (ns == null) throw new InvalidOperationException("Invalid namespace " + scope);

            // Only SELECT * FROM a class and ASSOCIATORS OF a path with AssocClass are understood,
            // unlike real WQL with property lists and WHERE clauses.
            Match select = Regex.Match(query, @"^SELECT \* FROM (\w+)$", RegexOptions.IgnoreCase);
            if (select.Success)
                return new ManagementObjectCollection(Instances(ns, select.Groups[1].Value));

            Match assoc = Regex.Match(query, @"^ASSOCIATORS OF \{" + PATH + @"\} WHERE AssocClass=(\w+)$", RegexOptions.IgnoreCase);
            if (!assoc.Success) throw new InvalidOperationException("Invalid query " + query);

            var found = new List<XElement>();
            foreach (XElement link in Instances(ns, assoc.Groups[4].Value))
            {
                string ante = (string)link.Attribute("Antecedent"), dep = (string)link.Attribute("Dependent");
                if (SameObject(ante, assoc)) found.AddRange(Resolve(ns, dep));
                else if (SameObject(dep, assoc)) found.AddRange(Resolve(ns, ante));
            }
            return new ManagementObjectCollection(found);
        }

        public void Dispose() { }

        private static IEnumerable<XElement> Instances(XElement ns, string className)
        {
            return ns.Elements().Where(e => string.Equals(e.Name.LocalName, className, StringComparison.OrdinalIgnoreCase));
        }

        private static bool SameObject(string path, Match obj)
        {
            Match m = Regex.Match(path ?? "", "^" + PATH + "$");
            return m.Success
                && string.Equals(m.Groups[1].Value, obj.Groups[1].Value, StringComparison.OrdinalIgnoreCase)
                && string.Equals(m.Groups[2].Value, obj.Groups[2].Value, StringComparison.OrdinalIgnoreCase)
                && Unescape(m.Groups[3].Value) == Unescape(obj.Groups[3].Value);
        }

        private static IEnumerable<XElement> Resolve(XElement ns, string path)
        {
            Match m = Regex.Match(path ?? "", "^" + PATH + "$");
            if (!m.Success) return Enumerable.Empty<XElement>();
            return Instances(ns, m.Groups[1].Value).Where(e => (string)e.Attribute(m.Groups[2].Value) == Unescape(m.Groups[3].Value));
        }

        private static string Unescape(string value) { return Regex.Replace(value, @"\\(.)", "$1"); }
    }

    internal class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(IEnumerable<XElement> instances)
        {
            objects = instances.Select(e => new ManagementObject(e)).ToList();
        }

        public IEnumerator GetEnumerator() { return objects.GetEnumerator(); }

        public void Dispose() { }
    }

    internal class ManagementObject
    {
        private readonly XElement instance;

        internal ManagementObject(XElement instance) { this.instance = instance; }

        // Property value, null where the instance has no such property
        public object this[string propertyName]
        {
            // Every value is a string and a missing property gives null, whereas the real indexer
            // returns the property's CIM type and throws ManagementException for an unknown name.
            get { return (string)instance.Attribute(propertyName); }
        }
    }

    internal static class ManagementDateTimeConverter
    {
        // DMTF datetime: yyyyMMddHHmmss.ffffff, then the sign and the UTC offset in minutes
        public static DateTime ToDateTime(string dmtfDate)
        {
            DateTime time = DateTime.ParseExact(dmtfDate.Substring(0, 21), "yyyyMMddHHmmss.ffffff", CultureInfo.InvariantCulture);
            int offset = int.Parse(dmtfDate.Substring(21), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture);
            return new DateTimeOffset(time, TimeSpan.FromMinutes(offset)).LocalDateTime;
        }
    }
}
