#nullable disable
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// What the option dialogs show in their property grid: a working copy of an options
    /// object, limited to the named properties (all public read-write ones when none are
    /// named). Apply writes the edited values back to the original object.
    /// </summary>
    internal sealed class OptionsPropertyView : ICustomTypeDescriptor
    {
        readonly object m_pOriginal;
        readonly PropertyDescriptorCollection m_pProperties;

        public object Copy { get; }

        public OptionsPropertyView(object pOriginal, params string[] sNames)
        {
            m_pOriginal = pOriginal ?? throw new ArgumentNullException(nameof(pOriginal));
            Copy = JsonConvert.DeserializeObject(JsonConvert.SerializeObject(pOriginal), pOriginal.GetType());
            List<PropertyDescriptor> pAll = TypeDescriptor.GetProperties(pOriginal).Cast<PropertyDescriptor>().Where(p => !p.IsReadOnly).ToList();
            PropertyDescriptor[] pShown = sNames != null && sNames.Length > 0
                ? sNames.Select(n => pAll.FirstOrDefault(p => p.Name == n)).Where(p => p != null).ToArray()
                : pAll.ToArray();
            m_pProperties = new PropertyDescriptorCollection(pShown, true);
        }

        /// <summary>
        /// Copies the shown properties from the working copy to the original.
        /// </summary>
        public void Apply()
        {
            foreach (PropertyDescriptor pProperty in m_pProperties)
                pProperty.SetValue(m_pOriginal, pProperty.GetValue(Copy));
        }

        public AttributeCollection GetAttributes() => TypeDescriptor.GetAttributes(Copy);
        public string GetClassName() => TypeDescriptor.GetClassName(Copy);
        public string GetComponentName() => TypeDescriptor.GetComponentName(Copy);
        public TypeConverter GetConverter() => TypeDescriptor.GetConverter(Copy);
        public EventDescriptor GetDefaultEvent() => null;
        public PropertyDescriptor GetDefaultProperty() => null;
        public object GetEditor(Type editorBaseType) => null;
        public EventDescriptorCollection GetEvents() => EventDescriptorCollection.Empty;
        public EventDescriptorCollection GetEvents(Attribute[] attributes) => EventDescriptorCollection.Empty;
        public PropertyDescriptorCollection GetProperties() => m_pProperties;
        public PropertyDescriptorCollection GetProperties(Attribute[] attributes) => m_pProperties;
        public object GetPropertyOwner(PropertyDescriptor pd) => Copy;
    }
}
