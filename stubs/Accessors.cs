// Stand-in for the host's generic data accessors (BusDataAccessSupporterBase): read an attribute or a
// relation of a data model object by its name.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TorneTec.Hbc.Data;

namespace torneTec.Bus.Common.BusDataAccessSupporterBase.Interfaces.Common
{
    #region AttributeAccessor

    /// <summary>
    /// Reads one attribute of an object, converted to T: a string, or a nullable number, bool or
    /// enum. An object without the attribute gives null.
    /// </summary>
    public class AttributeAccessor<T>
    {
        private readonly string m_Name;

        public AttributeAccessor(string name)
        {
            this.m_Name = name;
        }

        public T GetValue(IObjectBase objectBase)
        {
            string text;
            if (!objectBase.Attributes.TryGetValue(this.m_Name, out text))
            {
                return default(T);
            }
            Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (type.IsEnum)
            {
                return (T)Enum.Parse(type, text);
            }
            return (T)Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }

    #endregion

    #region RelationAccessor

    /// <summary>
    /// Reads the objects linked to an object under one relation, in file order; none gives an
    /// empty list.
    /// </summary>
    public class RelationAccessor
    {
        private readonly string m_Name;

        public RelationAccessor(string name)
        {
            this.m_Name = name;
        }

        public IEnumerable<IObjectBase> Children(IObjectBase objectBase)
        {
            IList<IObjectBase> children;
            if (objectBase.Relations.TryGetValue(this.m_Name, out children))
            {
                return children;
            }
            return Enumerable.Empty<IObjectBase>();
        }
    }

    #endregion
}
