// Stand-in for System.Diagnostics.Eventing.Reader (the Windows Event Log) on machines without
// Windows: reads the events that MainForm queries from events.xml in the host folder (see
// HostFolder.cs). Compiled into HardwareDiag.exe, it takes the place of System.Core's types;
// on Windows the real Event Log is used instead.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Xml.Xsl;
using HardwareDiag.Stubs;

namespace System.Diagnostics.Eventing.Reader
{
    internal enum PathType { LogName = 1 }

    internal class EventLogQuery
    {
        internal readonly string Path;
        internal readonly string Query;

        /// <summary>
        /// The pathType argument is ignored and the path is always taken as a log name, whereas the
        /// real class uses it to tell a log name from a log file path.
        /// </summary>
        public EventLogQuery(string path, PathType pathType, string query)
        {
            Path  = path;
            Query = query;
        }
    }

    internal class EventLogReader : IDisposable
    {
        private readonly string logName;
        private readonly XPathExpression filter;
        private readonly IEnumerator<XElement> events;

        public EventLogReader(EventLogQuery eventQuery)
        {
            logName = eventQuery.Path;
            filter  = XPathExpression.Compile(eventQuery.Query);
            filter.SetContext(new WindowsXPathContext());
            events  = XDocument.Load(HostFolder.PathOf("events.xml")).Root.Elements("Event").ToList().GetEnumerator();
        }

        // Next event of the query's log that its XPath selects, null at the end
        public EventRecord ReadEvent()
        {
            while (events.MoveNext())
            {
                XElement ev = events.Current;
                if ((string)ev.Element("System")?.Element("Channel") != logName) continue;
                if (new XDocument(new XElement(ev)).CreateNavigator().Select(filter).MoveNext())
                    return new EventRecord(ev);
            }
            return null;
        }

        public void Dispose() { events.Dispose(); }
    }

    internal class EventRecord : IDisposable
    {
        private readonly XElement ev;

        internal EventRecord(XElement ev) { this.ev = ev; }

        public string ProviderName { get { return (string)SystemPart.Element("Provider")?.Attribute("Name"); } }

        public int Id { get { return (int)SystemPart.Element("EventID"); } }

        public DateTime? TimeCreated
        {
            get
            {
                string time = (string)SystemPart.Element("TimeCreated")?.Attribute("SystemTime");
                return time == null ? (DateTime?)null : XmlConvert.ToDateTime(time, XmlDateTimeSerializationMode.Local);
            }
        }

        /// <summary>
        /// Each value is the element's text as a string, whereas the real Event Log gives each
        /// property its native type, such as an integer.
        /// </summary>
        public IList<EventProperty> Properties
        {
            get { return ev.Elements("EventData").Elements("Data").Select(d => new EventProperty(d.Value)).ToList(); }
        }

        /// <summary>
        /// Returns the message stored with the event instead of rendering it from the provider's
        /// message resources, as the real method does.
        /// </summary>
        public string FormatDescription() { return (string)ev.Element("RenderingInfo")?.Element("Message"); }

        public void Dispose() { }

        private XElement SystemPart { get { return ev.Element("System"); } }
    }

    internal class EventProperty
    {
        internal EventProperty(object value) { Value = value; }

        public object Value { get; private set; }
    }

    // ────────────────────────────────────────────────────────────────
    // Windows' XPath extension: timediff(@SystemTime) — milliseconds from that time until now
    // ────────────────────────────────────────────────────────────────
    internal class WindowsXPathContext : XsltContext, IXsltContextFunction
    {
        public WindowsXPathContext() : base(new NameTable()) { }

        public override IXsltContextFunction ResolveFunction(string prefix, string name, XPathResultType[] ArgTypes)
        {
            return prefix == "" && name == "timediff" ? this : null;
        }

        public override IXsltContextVariable ResolveVariable(string prefix, string name) { return null; }
        public override int CompareDocument(string baseUri, string nextbaseUri) { return 0; }
        public override bool PreserveWhitespace(XPathNavigator node) { return false; }
        public override bool Whitespace { get { return false; } }

        public int Minargs { get { return 1; } }
        public int Maxargs { get { return 1; } }
        public XPathResultType ReturnType { get { return XPathResultType.Number; } }
        public XPathResultType[] ArgTypes { get { return new[] { XPathResultType.NodeSet }; } }

        public object Invoke(XsltContext xsltContext, object[] args, XPathNavigator docContext)
        {
            XPathNodeIterator time = (XPathNodeIterator)args[0];
            if (!time.MoveNext()) return double.NaN;
            return (DateTime.UtcNow - XmlConvert.ToDateTime(time.Current.Value, XmlDateTimeSerializationMode.Utc)).TotalMilliseconds;
        }
    }
}
