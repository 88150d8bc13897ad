/*
 * Defines a table's user-defined fields and shows them in a property grid as dynamic properties.
 * TableInfo keeps the FieldInfo list, and FieldInfo maps its stored data type to a .NET type.
 * DynamicPropertyDescriptor uses that type to present one field whose value lives in the ElmInfo
 * dictionary of a network element. Values are read and written by field name, so a field's Name is
 * what links its definition to the stored values.
 */
using CyneTra.Core.Utl;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms;

namespace CyneTra.Core.Info
{
    public class TableInfo
    {
        /// <summary>
        /// Adds six default fields only when Fields is null; an existing list, even an empty one,
        /// is left untouched.
        /// </summary>
        public void AddSeadFields()
        {
            if (Fields == null)
            {
                Fields = new List<FieldInfo>();
                Fields.Add(new FieldInfo() { Name = "YR_INST", Alias = "Install Year", DataType = FieldDataType.Integer });
                Fields.Add(new FieldInfo() { Name = "YR_RETIRE", Alias = "Retire Year", DataType = FieldDataType.Integer });
                Fields.Add(new FieldInfo() { Name = "ZONE", Alias = "Zone", DataType = FieldDataType.String });
                Fields.Add(new FieldInfo() { Name = "MATERIAL", Alias = "Material", DataType = FieldDataType.String });
                Fields.Add(new FieldInfo() { Name = "PHASE", Alias = "Phase", DataType = FieldDataType.Integer});
                Fields.Add(new FieldInfo() { Name = "COST_ID", Alias = "Cost ID", DataType = FieldDataType.String });
            }
        }

        public List<FieldInfo> Fields { get; set; }
        /// <summary>
        /// Returns false without changes when a field of the same name exists, compared
        /// case-insensitively, so adding "Zone" after the default ZONE fails. int and long map to
        /// Integer and double and float to Double. DateTime and bool map to their own types, and
        /// any other type maps to String.
        /// </summary>
        public bool AddField(string sName, Type nType, string sAlias = null)
        {
            if (Fields == null) Fields = new List<FieldInfo>();

            // Check if field already exists
            if (Fields.Any(p => p.Name.ToUpper() == sName.ToUpper())) return false;

            FieldDataType nDataType = FieldDataType.String;
            if (nType == typeof(int) || nType == typeof(long))
                nDataType = FieldDataType.Integer;
            else if (nType == typeof(double) || nType == typeof(float))
                nDataType = FieldDataType.Double;
            else if (nType == typeof(DateTime))
                nDataType = FieldDataType.DateTime;
            else if (nType == typeof(bool))
                nDataType = FieldDataType.Boolean;

            Fields.Add(new FieldInfo() { Name = sName, DataType = nDataType, Alias = sAlias });

            return true;
        }
        
    }

    /// <summary>
    /// Describes one field. Name and DataType show read-only in a property grid, while DefaultValue
    /// and Category are hidden from it.
    /// </summary>
    public class FieldInfo
    {
        [ReadOnly(true)]
        public string Name { get; set; }

        public string Alias { get; set; }

        [ReadOnly(true)]
        public FieldDataType DataType { get; set; }

        [Browsable(false)]
        public object DefaultValue { get; set; }

        /// <summary>
        /// Maps DataType back to a .NET type, defaulting to string. The mapping is narrower than
        /// AddField's, so a field added as long comes back as int, and one added as float comes
        /// back as double.
        /// </summary>
        public Type GetFieldType()
        {
            Type nType = typeof(string);
            switch(DataType)
            {
                case FieldDataType.String:
                    nType = typeof(string);
                    break;
                case FieldDataType.Integer:
                    nType = typeof(int);
                    break;
                case FieldDataType.Double:
                    nType = typeof(double);
                    break;
                case FieldDataType.DateTime:
                    nType = typeof(DateTime);
                    break;
                case FieldDataType.Boolean:
                    nType = typeof(bool);
                    break;
            }

            return nType;
        }

        /// <summary>
        /// Becomes the property grid category of the field's dynamic property.
        /// </summary>
        [Browsable(false)]
        public string Category { get; set; } = "Information";
    }

    /// <summary>
    /// Holds per-element field values keyed by field name; the dictionary is created along with the
    /// object.
    /// </summary>
    public class ElementInfo
    {
        [Browsable(false)]
        public Dictionary<string, object> ElmInfo { get; set; } = new Dictionary<string, object>();
    }

    /// <summary>
    /// Presents one FieldInfo as a property grid property whose value is kept in an element's
    /// ElmInfo dictionary instead of a real .NET property.
    /// </summary>
    public class DynamicPropertyDescriptor : PropertyDescriptor
    {
        private readonly Type _type;
        private readonly string _name;
        private readonly string _category;
        private readonly string _displayName;

        /// <summary>
        /// Copies the field's name, type and category once, so later edits to the FieldInfo do not
        /// reach an existing descriptor. The display name falls back to Name when Alias is empty.
        /// </summary>
        public DynamicPropertyDescriptor(FieldInfo field) : base(field.Name, null)
        {
            _name = field.Name;
            _type = field.GetFieldType();
            _category = field.Category;
            _displayName = String.IsNullOrEmpty(field.Alias) ? field.Name : field.Alias;
        }

        public override string Category => _category;
        public override string DisplayName => _displayName;

        public override Type PropertyType => _type;
        public override Type ComponentType => typeof(ElementInfo);
        public override bool IsReadOnly => false;

        /// <summary>
        /// Returns null for a null component, an element type not resolved by GetElmInfo, or a
        /// field with no stored value yet.
        /// </summary>
        public override object GetValue(object component)
        {
            if (component == null) return null;

            ElementInfo elm = GetElmInfo(component);
            if (elm == null) return null;

            return elm.ElmInfo.ContainsKey(_name) ? elm.ElmInfo[_name] : null;
          
        }

        /// <summary>
        /// Adds or overwrites the value under the field name; null components and unresolved
        /// element types are ignored.
        /// </summary>
        public override void SetValue(object component, object value)
        {
            if (component == null) return;

            ElementInfo elm = GetElmInfo(component);
            if (elm == null) return;

            elm.ElmInfo[_name] = value;          
        }

        /// <summary>
        /// Resolves the ElementInfo of the listed water and SWMM element types by type test. Any
        /// other object yields null, so a new element type needs its own branch here.
        /// </summary>
        private ElementInfo GetElmInfo(object component)
        {
            ElementInfo elm = null;
            if (component == null) return null;

            if (component is Water.Junction)
                elm = ((Water.Junction)component).ElmInfo;
            else if (component is Water.Pipe)
                elm = ((Water.Pipe)component).ElmInfo;
            else if (component is Water.Tank)
                elm = ((Water.Tank)component).ElmInfo;
            else if (component is Water.Reservoir)
                elm = ((Water.Reservoir)component).ElmInfo;
            else if (component is Water.Pump)
                elm = ((Water.Pump)component).ElmInfo;
            else if (component is Water.Valve)
                elm = ((Water.Valve)component).ElmInfo;
            else if (component is SWMM.Junction)
                elm = ((SWMM.Junction)component).ElmInfo;
            else if (component is SWMM.Conduit)
                elm = ((SWMM.Conduit)component).ElmInfo;
            else if (component is SWMM.Subcatchment)
                elm = ((SWMM.Subcatchment)component).ElmInfo;
            else if (component is SWMM.Storage)
                elm = ((SWMM.Storage)component).ElmInfo;
            else if (component is SWMM.Outfall)
                elm = ((SWMM.Outfall)component).ElmInfo;
            else if (component is SWMM.Divider)
                elm = ((SWMM.Divider)component).ElmInfo;
            else if (component is SWMM.Divider)
                elm = ((SWMM.Divider)component).ElmInfo;
            else if (component is SWMM.Pump)
                elm = ((SWMM.Pump)component).ElmInfo;
            else if (component is SWMM.Orifice)
                elm = ((SWMM.Orifice)component).ElmInfo;
            else if (component is SWMM.Weir)
                elm = ((SWMM.Weir)component).ElmInfo;
            else if (component is SWMM.Outlet)
                elm = ((SWMM.Outlet)component).ElmInfo;
            else if (component is SWMM.Raingage)
                elm = ((SWMM.Raingage)component).ElmInfo;

            return elm;
        }                                      

        /// <summary>
        /// Values cannot be reset and are never reported as changed from a default, so the property
        /// grid shows none of them in bold.
        /// </summary>
        public override bool CanResetValue(object component) => false;
        public override void ResetValue(object component) { }
        public override bool ShouldSerializeValue(object component) => false;
    }
}
