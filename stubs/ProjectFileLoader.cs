// Stand-in for the host's project loading: fills the bus configuration and the network description
// from the <BusCfg> and <KMatrix> parts of a project file.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using TorneTec.Hbc.Data;

namespace torneTec.Bus.Common.BusDataAccessSupporter.Interfaces.FlexRayDataModel
{
    #region ProjectFileLoader

    /// <summary>
    /// Each element under &lt;BusCfg&gt; or &lt;KMatrix&gt; is one object of the kind it names, its
    /// XML attributes its attribute values; each of its child elements links it, under the
    /// relation the child names, to the object whose Id the child's ref gives.
    /// </summary>
    public static class ProjectFileLoader
    {
        public static void Load(XDocument project, out IBusCfgData busCfgData, out IKMatrixData kMatrixData)
        {
            IList<XElement> elements = project.Root.Elements("BusCfg").Concat(project.Root.Elements("KMatrix")).Elements().ToList();
            IDictionary<XElement, IObjectBase> objects = new Dictionary<XElement, IObjectBase>();
            IDictionary<string, IObjectBase> objectsById = new Dictionary<string, IObjectBase>();
            foreach (XElement element in elements)
            {
                ObjectBase objectBase = new ObjectBase();
                foreach (XAttribute attribute in element.Attributes())
                {
                    objectBase.Attributes[attribute.Name.LocalName] = attribute.Value;
                }
                objects.Add(element, objectBase);
                if (element.Attribute("Id") != null)
                {
                    objectsById.Add(element.Attribute("Id").Value, objectBase);
                }
            }
            foreach (XElement element in elements)
            {
                foreach (XElement link in element.Elements())
                {
                    IList<IObjectBase> related;
                    if (!objects[element].Relations.TryGetValue(link.Name.LocalName, out related))
                    {
                        related = new List<IObjectBase>();
                        objects[element].Relations.Add(link.Name.LocalName, related);
                    }
                    related.Add(objectsById[link.Attribute("ref").Value]);
                }
            }
            busCfgData = new BusCfgData(ObjectsByKind(project, "BusCfg", objects));
            kMatrixData = new KMatrixData(ObjectsByKind(project, "KMatrix", objects));
        }

        private static ILookup<string, IObjectBase> ObjectsByKind(XDocument project, string part, IDictionary<XElement, IObjectBase> objects)
        {
            return project.Root.Elements(part).Elements().ToLookup(element => element.Name.LocalName, element => objects[element]);
        }
    }

    #endregion
}
