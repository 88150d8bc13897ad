/*
 * Describes the attribute fields of asset tables and exposes each element's extra attribute values
 * as editable grid properties. TableInfo keeps a list of FieldInfo entries, filled either with a
 * fixed default set or one at a time by AddField, which maps a CLR type to a FieldDataType.
 * FieldInfo.GetFieldType maps that back to a CLR type. A DynamicPropertyDescriptor is built from
 * one FieldInfo and reads and writes values under the field name in the ElmInfo dictionary of
 * whichever water or SWMM element is passed in. A grid can therefore show user-defined fields that
 * have no compiled property behind them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;
using System.Linq.Expressions;
using CyneTra.Core.Common;
using CyneTra.Core.Water;

namespace CyneTra.Core.Info
{
    public class TableInfo
    {
        /// <summary>
        /// Fields are added only when Fields is still null, so once AddField or a setter has
        /// created the list, even an empty one, this call adds nothing.
        /// </summary>
        public void AddSeadFields(bool bAddPopulationField = false)
        {
            if (Fields == null)
            {
                Fields = new List<FieldInfo>();
                Fields.Add(new FieldInfo { Name = "YR_INST", Alias = "Install Year", DataType = FieldDataType.Integer });
                Fields.Add(new FieldInfo { Name = "YR_RETIRE", Alias = "Retire Year", DataType = FieldDataType.Integer });
                Fields.Add(new FieldInfo { Name = "ZONE", Alias = "Zone", DataType = FieldDataType.String });
                Fields.Add(new FieldInfo { Name = "MATERIAL", Alias = "Material", DataType = FieldDataType.String });
                Fields.Add(new FieldInfo { Name = "PHASE", Alias = "Phase", DataType = FieldDataType.Integer });
                Fields.Add(new FieldInfo { Name = "COST_ID", Alias = "Cost ID", DataType = FieldDataType.String });

                // Population is appended after the six fixed fields, so with the flag set the list
                // holds seven entries.
                if (bAddPopulationField)
                    Fields.Add(new FieldInfo { Name = "Population", Alias = "Population", DataType = FieldDataType.Double });

            }
        }

        public List<FieldInfo> Fields { get; set; }
        public bool AddField(string sName, Type nType, string? sAlias=null)
        {
            if(Fields == null)
                Fields = new List<FieldInfo>();
            // Names are compared after upper-casing both sides, so adding "zone" when "ZONE"
            // exists is refused and returns false without changing the list.
            if (Fields.Any(p => p.Name.ToUpper() == sName.ToUpper())) //existing ones
                return false;
            // Any type not listed below, such as decimal, short or string, is stored as String. A
            // long maps to Integer, which GetFieldType turns back into int, so a long field comes
            // back as int.
            FieldDataType fieldDataType = FieldDataType.String;
            if(nType == typeof(int) || nType == typeof(long))
                fieldDataType = FieldDataType.Integer;
            else if(nType == typeof(double) || nType == typeof(float))
                fieldDataType = FieldDataType.Double;
            else if(nType == typeof(DateTime))
                fieldDataType = FieldDataType.DateTime;
            else if(nType == typeof(bool))
                fieldDataType = FieldDataType.Boolean;

            Fields.Add(new FieldInfo { Name = sName, DataType = fieldDataType, Alias = sAlias });
            return true;
        }
    }


    public class FieldInfo
    {
        /// <summary>
        /// This default category is copied into every DynamicPropertyDescriptor built from the
        /// field, so fields are grouped under "Information" unless Category is set.
        /// </summary>
        string _category = "Information";

        /// <summary>
        /// The ReadOnly and Browsable attributes only affect how a FieldInfo itself appears in a
        /// property grid: Name and DataType are shown read-only, while DefaultValue and Category
        /// are hidden.
        /// </summary>
        [ReadOnly(true)]
        public string Name { get; set; }
        public string Alias { get; set; }
        [ReadOnly(true)]
        public FieldDataType DataType { get; set; }
        [Browsable(false)]
        public object DefaultValue { get; set; }
        /// <summary>
        /// The result starts as string, so an enum value not handled by the switch also yields
        /// typeof(string).
        /// </summary>
        public Type GetFieldType()
        {
            Type fieldType = typeof(string);
            switch(DataType)
            {
                case FieldDataType.String:
                    fieldType = typeof(string);
                    break;
                case FieldDataType.Integer:
                    fieldType = typeof(int);
                    break;
                case FieldDataType.Double:
                    fieldType = typeof(double);
                    break;
                case FieldDataType.DateTime:
                    fieldType = typeof(DateTime);
                    break;
                case FieldDataType.Boolean:
                    fieldType = typeof(bool);
                    break;
                default:
                    break; 
            }
            return fieldType;
        }
        [Browsable(false)]
        public string Category { get => _category; set => _category = value; }
    }


    public class ElementInfo
    {
        

        [Browsable(false)]
        public Dictionary<string, object> ElmInfo { get; set; } = new Dictionary<string, object>();
    }

    public class DynamicPropertyDescriptor : PropertyDescriptor
    {
        private readonly Type _type;
        private readonly string _name;
        private readonly string _category;
        private readonly string _displayName;

        /// <summary>
        /// No attributes are passed to the base. The display name falls back to the field name when
        /// Alias is null or empty, for example Name "ZONE" with no alias is shown as "ZONE".
        /// </summary>
        public DynamicPropertyDescriptor(FieldInfo field) : base(field.Name, null)
        {
            
            _name = field.Name;
            _type = field.GetFieldType();
            _category = field.Category;
            _displayName = string.IsNullOrEmpty(field.Alias) ? field.Name : field.Alias; //for Properties DataGridView display
        }

        public override string Category => _category;

        public override string DisplayName => _displayName;

        public override Type PropertyType => _type;

        public override Type ComponentType => typeof(ElementInfo);

        public override bool IsReadOnly => false; // 改为 false 以解决值不变的问题

        /// <summary>
        /// Returns null when the component is null, is not a recognised element type, has no
        /// ElmInfo, or has no entry for this field. A stored value is returned as it is, with no
        /// conversion to PropertyType.
        /// </summary>
        public override object GetValue(object component)
        {
            if (component == null) return null;
            ElementInfo addInfo = GetElmInfo(component);
            if(addInfo == null) return null;
            return addInfo.ElmInfo.ContainsKey(_name) ? addInfo.ElmInfo[_name] : null;
        }

        /// <summary>
        /// Adds or overwrites the entry under the field name. For a null component, an unrecognised
        /// type or a missing ElmInfo, it returns without storing anything.
        /// </summary>
        public override void SetValue(object component, object value)
        {
            if (component == null) return;
            ElementInfo addInfo = GetElmInfo(component);
            if (addInfo == null) return;
            addInfo.ElmInfo[_name] = value;
        }

        /// <summary>
        /// Type tests run in order and the first match decides, so Water.Junction and SWMM.Junction
        /// are told apart by namespace. Any other type returns null, as does an element whose
        /// ElmInfo is null.
        /// </summary>
        private ElementInfo? GetElmInfo(object component)
        {
            ElementInfo? addInfo = null;
            if (component == null) return null;
            if (component is Water.Junction)
                addInfo = ((Water.Junction)component).ElmInfo;
            else if (component is Water.Pipe)
                addInfo = ((Water.Pipe)component).ElmInfo;
            else if (component is Water.Tank)
                addInfo = ((Water.Tank)component).ElmInfo;
            else if (component is Water.Reservoir)
                addInfo = ((Water.Reservoir)component).ElmInfo;
            else if (component is Water.Pump)
                addInfo = ((Water.Pump)component).ElmInfo;
            else if (component is Water.Valve)
                addInfo = ((Water.Valve)component).ElmInfo; 
            else if (component is SWMM.Junction)
                addInfo = ((SWMM.Junction)component).ElmInfo;
            else if (component is SWMM.Conduit)
                addInfo = ((SWMM.Conduit)component).ElmInfo;
            else if (component is SWMM.Subcatchment)
                addInfo = ((SWMM.Subcatchment)component).ElmInfo;
            else if (component is SWMM.Storage)
                addInfo = ((SWMM.Storage)component).ElmInfo;
            else if (component is SWMM.Outfall)
                addInfo = ((SWMM.Outfall)component).ElmInfo;
            else if (component is SWMM.Divider)
                addInfo = ((SWMM.Divider)component).ElmInfo;
            else if (component is  SWMM.Pump)
                addInfo = ((SWMM.Pump)component).ElmInfo;
            else if (component is  SWMM.Orifice)
                addInfo = ((SWMM.Orifice)component).ElmInfo;
            else if (component is  SWMM.Weir)
                addInfo = ((SWMM.Weir)component).ElmInfo;
            else if (component is  SWMM.Outlet)
                addInfo = ((SWMM.Outlet)component).ElmInfo;
            else if (component is  SWMM.Raingage)
                addInfo = ((SWMM.Raingage)component).ElmInfo;
            return addInfo;
        }

        /// <summary>
        /// Values cannot be reset, and no value is reported as differing from a default.
        /// </summary>
        public override bool CanResetValue(object component) => false;
        public override void ResetValue(object component) { }
        public override bool ShouldSerializeValue(object component) => false;
    }

}
