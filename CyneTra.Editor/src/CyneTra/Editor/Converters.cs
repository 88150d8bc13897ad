/*
 * Supplies the type converters and descriptors a property grid uses for the editor's objects.
 * BaseStringConverter picks an ID kind from the property's name and offers that kind's list from
 * EditorComboData as a drop-down that still accepts typed text. DEMStringConverter swaps in one
 * shared static list. The two double converters change only how numbers are shown or read.
 * DictionaryPropertyGridAdapter turns each dictionary key into a property whose get and set go
 * straight to the dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace CyneTra.Editor;

/// <summary>
/// Text property with a drop-down of the IDs the model holds for it: the kind is found from the
/// property's name (a pattern, curve, time series, gage, pollutant ... ID). Other text may be typed.
/// </summary>
public class BaseStringConverter : StringConverter
{
    /// <summary>
    /// The entries are scanned in order and the first match wins, so a name holding two words takes
    /// the earlier one: "PumpCurve" hits "Curve" before "Pump" is tried and gets CURVE.
    /// </summary>
    private static readonly (string Word, ComboDataType Type)[] m_pKinds =
    {
        ("Pattern", ComboDataType.PATTERN), ("Curve", ComboDataType.CURVE), ("Series", ComboDataType.TimeSeries),
        ("Gage", ComboDataType.Raingage), ("Aquifer", ComboDataType.Aquifer), ("Snow", ComboDataType.SnowPack),
        ("Hydrograph", ComboDataType.UHGroup), ("UH", ComboDataType.UHGroup), ("LID", ComboDataType.LIDControl),
        ("Street", ComboDataType.Street), ("Inlet", ComboDataType.Inlet), ("Tsect", ComboDataType.Transect),
        ("Transect", ComboDataType.Transect), ("Pollut", ComboDataType.Pollutant), ("BOD", ComboDataType.Pollutant),
        ("Landuse", ComboDataType.Landuse), ("LandUse", ComboDataType.Landuse), ("Pump", ComboDataType.SurgePump)
    };

    public static ComboDataType? GetComboDataType(string sPropertyName)
    {
        if (string.IsNullOrEmpty(sPropertyName)) return null;
        // Matching is a case-insensitive substring test, so "TimeSeriesID" matches "Series" and
        // "snowPack" matches "Snow".
        foreach (var k in m_pKinds)
            if (sPropertyName.IndexOf(k.Word, StringComparison.OrdinalIgnoreCase) >= 0) return k.Type;
        // Short names such as P2 are demand patterns.
        if (sPropertyName.Length == 2 && sPropertyName[0] == 'P' && char.IsDigit(sPropertyName[1])) return ComboDataType.PATTERN;
        // Null means the name gives no kind, and GetValues then offers nothing.
        return null;
    }

    /// <summary>
    /// Returns null when the name gives no kind or when the host has not filled that kind's list
    /// yet; GetStandardValues turns either case into an empty drop-down.
    /// </summary>
    protected virtual List<string> GetValues(ITypeDescriptorContext context)
    {
        ComboDataType? nType = GetComboDataType(context?.PropertyDescriptor?.Name);
        return nType == null ? null : EditorComboData.GetComboValueList(nType.Value);
    }

    public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
    {
        return true;
    }

    /// <summary>
    /// False lets the user type text that is not in the drop-down.
    /// </summary>
    public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
    {
        return false;
    }

    public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
    {
        return new StandardValuesCollection(GetValues(context)?.ToArray() ?? new string[0]);
    }
}

/// <summary>Ground elevation layer names: the host fills DEMLayerList.</summary>
public class DEMStringConverter : BaseStringConverter
{
    /// <summary>
    /// Shared by every property that uses this converter, whatever its name. It is copied into the
    /// drop-down each time standard values are asked for, and a null list shows as empty.
    /// </summary>
    public static List<string> DEMLayerList { get; set; } = new List<string>();

    protected override List<string> GetValues(ITypeDescriptorContext context)
    {
        return DEMLayerList;
    }
}

/// <summary>Shows a double with three decimals; reads any number.</summary>
public class FixedDoubleConverter : DoubleConverter
{
    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
    {
        // Only double-to-string is changed, so 1.23456 shows as "1.235"; parsing and other target
        // types go to DoubleConverter.
        if (destinationType == typeof(string) && value is double d) return d.ToString("F3", culture);
        return base.ConvertTo(context, culture, value, destinationType);
    }
}

/// <summary>Shows a fraction as a percentage (0.2 as "20%") and reads "20%" or "20" back as 0.2.</summary>
public class PercentageConverter : DoubleConverter
{
    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
    {
        // 0.125 becomes 12.5 and shows as "12.5%"; 0.2 shows as "20%" because "0.##" drops
        // trailing zeros.
        if (destinationType == typeof(string) && value is double d) return (d * 100).ToString("0.##", culture) + "%";
        return base.ConvertTo(context, culture, value, destinationType);
    }

    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
    {
        // " 20% " is trimmed to "20%", loses the percent sign, parses as 20 and returns 0.2, and
        // "20" gives the same result. Text that is not a number, including an empty string, makes
        // double.Parse throw.
        if (value is string s) return double.Parse(s.Trim().TrimEnd('%'), NumberStyles.Float, culture ?? CultureInfo.CurrentCulture) / 100;
        return base.ConvertFrom(context, culture, value);
    }
}

/// <summary>Shows the entries of a dictionary as the rows of an expandable grid property.</summary>
public class DictionaryPropertyGridAdapter : ICustomTypeDescriptor
{
    /// <summary>
    /// Held by reference, so edits in the grid write into this same dictionary.
    /// </summary>
    protected IDictionary _dictionary;

    public DictionaryPropertyGridAdapter(IDictionary d)
    {
        _dictionary = d;
    }

    protected virtual PropertyDescriptor GetDescriptor(object key)
    {
        return new DictionaryPropertyDescriptor(_dictionary, key);
    }

    public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
    {
        // Builds one property per key, in the dictionary's key order; a null dictionary gives an
        // empty collection.
        List<PropertyDescriptor> pList = new List<PropertyDescriptor>();
        if (_dictionary != null)
            foreach (object key in _dictionary.Keys) pList.Add(GetDescriptor(key));
        return new PropertyDescriptorCollection(pList.ToArray());
    }

    public PropertyDescriptorCollection GetProperties() => GetProperties(null);
    public AttributeCollection GetAttributes() => TypeDescriptor.GetAttributes(this, true);
    public string GetClassName() => TypeDescriptor.GetClassName(this, true);
    public string GetComponentName() => TypeDescriptor.GetComponentName(this, true);
    public TypeConverter GetConverter() => TypeDescriptor.GetConverter(this, true);
    public EventDescriptor GetDefaultEvent() => TypeDescriptor.GetDefaultEvent(this, true);
    public PropertyDescriptor GetDefaultProperty() => null;
    public object GetEditor(Type editorBaseType) => TypeDescriptor.GetEditor(this, editorBaseType, true);
    public EventDescriptorCollection GetEvents() => TypeDescriptor.GetEvents(this, true);
    public EventDescriptorCollection GetEvents(Attribute[] attributes) => TypeDescriptor.GetEvents(this, attributes, true);
    /// <summary>
    /// The dictionary is handed to the grid as the component, but the descriptors ignore it and use
    /// their own reference.
    /// </summary>
    public object GetPropertyOwner(PropertyDescriptor pd) => _dictionary;

    public override string ToString()
    {
        // The collapsed row shows the entry count.
        return _dictionary == null ? "" : _dictionary.Count.ToString();
    }

    private class DictionaryPropertyDescriptor : PropertyDescriptor
    {
        private readonly IDictionary _d;
        private readonly object _key;

        /// <summary>
        /// The key's text becomes the row label, and the key itself is kept to read and write the
        /// entry.
        /// </summary>
        internal DictionaryPropertyDescriptor(IDictionary d, object key) : base(key.ToString(), null)
        {
            _d = d;
            _key = key;
        }

        /// <summary>
        /// The type is taken from the current value each time, so the grid picks an editor for the
        /// value's runtime type; a null value is typed as object.
        /// </summary>
        public override Type PropertyType => _d[_key]?.GetType() ?? typeof(object);
        /// <summary>
        /// Writes straight to the dictionary entry and ignores the component argument.
        /// </summary>
        public override void SetValue(object component, object value) => _d[_key] = value;
        public override object GetValue(object component) => _d[_key];
        public override bool IsReadOnly => false;
        public override Type ComponentType => null;
        public override bool CanResetValue(object component) => false;
        public override void ResetValue(object component) { }
        public override bool ShouldSerializeValue(object component) => false;
    }
}

/// <summary>Read-only rows of (min, max, avg) summaries.</summary>
public class SummaryDictionaryPropertyGridAdapter : DictionaryPropertyGridAdapter
{
    public SummaryDictionaryPropertyGridAdapter(IDictionary d) : base(d)
    {
    }

    /// <summary>
    /// The base GetProperties calls this once per key, so overriding it is enough to change the
    /// descriptor of every row.
    /// </summary>
    protected override PropertyDescriptor GetDescriptor(object key)
    {
        return new SummaryDictionaryPropertyDescriptor(_dictionary, key);
    }
}
