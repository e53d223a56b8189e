// Stand-in for the maker's Peru library: a hierarchical key/value store kept as XML.
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Peru
{
    /// <summary>
    /// A store is an XML element; values are &lt;value key="..."&gt;text&lt;/value&gt; children and
    /// sub-stores are &lt;store name="..."&gt; children.
    /// </summary>
    public class ValueStore
    {
        public enum Access
        {
            Read,
            Write
        }

        private readonly XElement m_element;

        private ValueStore(XElement element)
        {
            m_element = element;
        }

        public static ValueStore CreateEmptyXmlValueStore()
        {
            return new ValueStore(new XElement("valuestore"));
        }

        /// <summary>Wraps an element read from a file (e.g. from a project file); changes go into that element.</summary>
        public static ValueStore FromXml(XElement element)
        {
            return new ValueStore(element);
        }

        /// <summary>The store's own element, for writing it into a file.</summary>
        public XElement ToXml()
        {
            return m_element;
        }

        /// <summary>
        /// Opens the named sub-store. With Write a missing one is created in this store; with Read
        /// a missing one comes back empty and detached, so every load returns its default.
        /// </summary>
        public ValueStore OpenSubStore(string sName, Access access)
        {
            XElement sub = m_element.Elements("store").FirstOrDefault(e => (string)e.Attribute("name") == sName);
            if (sub == null)
            {
                sub = new XElement("store", new XAttribute("name", sName));
                if (access == Access.Write)
                {
                    m_element.Add(sub);
                }
            }
            return new ValueStore(sub);
        }

        public string LoadString(string sKey, string sDefault)
        {
            XElement value = findValue(sKey);
            return value == null ? sDefault : value.Value;
        }

        public void StoreString(string sKey, string sValue)
        {
            XElement value = findValue(sKey);
            if (value != null)
            {
                value.Remove();
            }
            m_element.Add(new XElement("value", new XAttribute("key", sKey), sValue));
        }

        /// <summary>A missing or unreadable value loads as 0.</summary>
        public double LoadDouble(string sKey)
        {
            return LoadDouble(sKey, 0.0);
        }

        public double LoadDouble(string sKey, double fDefault)
        {
            double fValue;
            string s = LoadString(sKey, null);
            if (s == null || !double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out fValue))
            {
                return fDefault;
            }
            return fValue;
        }

        public void StoreDouble(string sKey, double fValue)
        {
            StoreString(sKey, fValue.ToString("R", CultureInfo.InvariantCulture));
        }

        private XElement findValue(string sKey)
        {
            return m_element.Elements("value").FirstOrDefault(e => (string)e.Attribute("key") == sKey);
        }
    }
}
