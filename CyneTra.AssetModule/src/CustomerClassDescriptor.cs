using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using CyneTra.Core.Info;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// What the property grid and the data service see of a model object: its own properties,
    /// less the fields the registration settings hide. The info table (user fields) rides along
    /// for the callers that read it.
    /// </summary>
    public class CustomerClassDescriptor : CustomTypeDescriptor
    {
        private readonly object m_pObject;
        private readonly HashSet<string>? m_pHiddenFields;

        public CustomerClassDescriptor(object pObject, TableInfo? pTableInfo, HashSet<string>? pHiddenFields)
            : base(TypeDescriptor.GetProvider(pObject).GetTypeDescriptor(pObject))
        {
            m_pObject = pObject;
            TableInfo = pTableInfo;
            m_pHiddenFields = pHiddenFields;
        }

        public TableInfo? TableInfo { get; }

        public object GetObject()
        {
            return m_pObject;
        }

        public override PropertyDescriptorCollection GetProperties()
        {
            return GetProperties(null);
        }

        public override PropertyDescriptorCollection GetProperties(Attribute[]? attributes)
        {
            PropertyDescriptorCollection pAll = attributes == null ? TypeDescriptor.GetProperties(m_pObject) : TypeDescriptor.GetProperties(m_pObject, attributes);
            if (m_pHiddenFields == null || m_pHiddenFields.Count == 0)
                return pAll;
            return new PropertyDescriptorCollection(pAll.Cast<PropertyDescriptor>().Where(p => !m_pHiddenFields.Contains(p.Name)).ToArray(), true);
        }

        public override object GetPropertyOwner(PropertyDescriptor? pd)
        {
            return m_pObject;
        }
    }
}
