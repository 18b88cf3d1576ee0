// Stand-in for the host's data model object (TorneTec.Hbc.Data): holds one object's attribute values
// and its related objects by name, as the project file loader reads them.
using System.Collections.Generic;

namespace TorneTec.Hbc.Data
{
    #region IObjectBase

    /// <summary>
    /// One object of the data model.
    /// </summary>
    public interface IObjectBase
    {
        /// <summary>
        /// The attribute values by attribute name, as text.
        /// </summary>
        IDictionary<string, string> Attributes { get; }

        /// <summary>
        /// The related objects by relation name, in file order.
        /// </summary>
        IDictionary<string, IList<IObjectBase>> Relations { get; }
    }

    #endregion

    #region ObjectBase

    /// <summary>
    /// In-memory object of the data model.
    /// </summary>
    public class ObjectBase : IObjectBase
    {
        private readonly IDictionary<string, string> m_Attributes = new Dictionary<string, string>();
        private readonly IDictionary<string, IList<IObjectBase>> m_Relations = new Dictionary<string, IList<IObjectBase>>();

        public IDictionary<string, string> Attributes
        {
            get { return this.m_Attributes; }
        }

        public IDictionary<string, IList<IObjectBase>> Relations
        {
            get { return this.m_Relations; }
        }
    }

    #endregion
}
