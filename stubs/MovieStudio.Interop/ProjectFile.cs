// Stand-in for the engine's project file (working): the timeline items and the module's value store as one XML file.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace MovieStudio.Interop
{
    /// <summary>
    /// &lt;project version="1"&gt;&lt;items&gt;&lt;item type="VideoItemData" id="3" .../&gt;...&lt;/items&gt;
    /// &lt;common&gt;&lt;valuestore&gt;...&lt;/valuestore&gt;&lt;/common&gt;&lt;/project&gt;, each item with all its
    /// properties and effects.
    /// </summary>
    internal static class ProjectFile
    {
        public static void Save(Peru.Uri uri, List<ItemData.ItemData> items, Peru.ValueStore common)
        {
            XElement itemsElement = new XElement("items");
            foreach (ItemData.ItemData item in items)
            {
                itemsElement.Add(item.ToXml());
            }
            XElement project = new XElement("project", new XAttribute("version", 1), itemsElement,
                                            new XElement("common", new XElement(common.ToXml())));
            project.Save(Peru.Pathes.UriToNativePath(uri));
        }

        /// <summary>Reads the items back with their stored ids; false for a missing, unreadable or foreign file.</summary>
        public static bool Load(Peru.Uri uri, out List<ItemData.ItemData> items, out Peru.ValueStore common)
        {
            items = null;
            common = null;
            try
            {
                XElement project = XElement.Load(Peru.Pathes.UriToNativePath(uri));
                if (project.Name != "project")
                {
                    return false;
                }
                List<ItemData.ItemData> loaded = new List<ItemData.ItemData>();
                foreach (XElement item in project.Element("items").Elements("item"))
                {
                    loaded.Add(ItemData.ItemData.FromXml(item));
                }
                common = Peru.ValueStore.FromXml(project.Element("common").Elements().First());
                items = loaded;
                return true;
            }
            catch (Exception)
            {
                common = null;
                return false;
            }
        }
    }
}
