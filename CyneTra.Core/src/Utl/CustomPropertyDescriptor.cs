/*
 * Adapts a CustomProperty to the PropertyDescriptor model that property grids use. Every read and
 * write goes straight to the wrapped property, and the component argument the grid passes in is
 * ignored.
 */
using System;
using System.ComponentModel;

namespace CyneTra.Core.Utl;

/// <summary>Shows one CustomProperty in a property grid, with its name, category, type and read-only flag; a write marks it dirty.</summary>
public class CustomPropertyDescriptor : PropertyDescriptor
{
    private readonly CustomProperty m_pProperty;

    public CustomPropertyDescriptor(ref CustomProperty pProperty, Attribute[] attributes) : base(pProperty.Name, attributes)
    {
        m_pProperty = pProperty;
    }

    public override string DisplayName => string.IsNullOrEmpty(m_pProperty.DisplayName) ? m_pProperty.Name : m_pProperty.DisplayName;
    public override string Category => m_pProperty.Category;
    public override Type ComponentType => null;
    public override bool IsReadOnly => m_pProperty.ReadOnly;
    /// <summary>
    /// The type is chosen in this order: the declared Type, then the runtime type of Value, then
    /// object. For example, a null Type with a Value of 2.5f gives Single.
    /// </summary>
    public override Type PropertyType => m_pProperty.Type ?? m_pProperty.Value?.GetType() ?? typeof(object);

    public override object GetValue(object component) => m_pProperty.Value;

    public override void SetValue(object component, object value)
    {
        m_pProperty.Value = value;
        // Dirty is set on every write, even when the new value equals the old one.
        m_pProperty.Dirty = true;
    }

    public override bool CanResetValue(object component) => false;
    public override void ResetValue(object component) { }
    public override bool ShouldSerializeValue(object component) => false;
}
