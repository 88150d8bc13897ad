/*
 * Exposes a runtime list of named values to property-grid style hosts through
 * ICustomTypeDescriptor. CustomClass stores CustomProperty items in CollectionBase's list. Its
 * attribute-taking GetProperties turns each visible item into a CustomPropertyDescriptor, so every
 * item appears as its own property with its own name, category and value. Most other descriptor
 * members defer to TypeDescriptor with the custom descriptor bypassed, which yields the class's
 * reflected metadata. Items are looked up by exact, case-sensitive Name, and Add accepts
 * duplicates, so the lookups return the first match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows.Forms;

namespace CyneTra.Core.Utl
{
    public class CustomClass : System.Collections.CollectionBase, ICustomTypeDescriptor
    {
        /// <summary>
        /// CollectionBase's default validation rejects null, so Add(null) throws
        /// ArgumentNullException; an item whose name is already present is still added.
        /// </summary>
        public void Add(CustomProperty Value)
        {
            base.List.Add(Value);
        }

        /// <summary>
        /// Removes only the first item whose Name matches exactly; an unknown name leaves the list
        /// unchanged.
        /// </summary>
        public void Remove(string Name)
        {
            foreach (CustomProperty Prop in base.List)
            {
                if (Prop.Name == Name)
                {
                    base.List.Remove(Prop);
                    // Returning right after the removal is needed, since continuing the foreach
                    // over a list that has just changed would throw InvalidOperationException.
                    return;

                }
            }
        }

        public bool IsExisting(string sName)
        {
            foreach (CustomProperty Prop in base.List)
            {
                if (Prop.Name == sName) return true;
            }
            return false;
        }

        /// <summary>
        /// Returns null when no item has that name, so callers must check the result before using
        /// it.
        /// </summary>
        public CustomProperty GetProperty(string sName)
        {
            foreach (CustomProperty Prop in base.List)
            {
                if (Prop.Name == sName) return Prop;
            }
            return null;
        }

        /// <summary>
        /// The getter casts the stored object back to CustomProperty; the setter passes through the
        /// same null validation as Add.
        /// </summary>
        public CustomProperty this[int index]
        {
            get
            {
                return (CustomProperty)base.List[index];
            }

            set
            {

                base.List[index] = value;
            }


        }

        #region "TypeDescriptor Implementation"

        public string GetClassName()
        {
            return TypeDescriptor.GetClassName(this, true);
        }

        public AttributeCollection GetAttributes()
        {
            return TypeDescriptor.GetAttributes(this, true);
        }

        public string GetComponentName()
        {
            return TypeDescriptor.GetComponentName(this, true);
        }

        public TypeConverter GetConverter()
        {
            return TypeDescriptor.GetConverter(this, true);
        }

        public EventDescriptor GetDefaultEvent()
        {
            return TypeDescriptor.GetDefaultEvent(this, true);
        }

        public PropertyDescriptor GetDefaultProperty()
        {
            return TypeDescriptor.GetDefaultProperty(this, true);
        }

        public object GetEditor(Type editorBaseType)
        {
            return TypeDescriptor.GetEditor(this, editorBaseType, true);
        }

        public EventDescriptorCollection GetEvents(Attribute[] attributes)
        {
            return TypeDescriptor.GetEvents(this, attributes, true);
        }

        public EventDescriptorCollection GetEvents()
        {
            return TypeDescriptor.GetEvents(this, true);
        }

        /// <summary>
        /// Builds the list the host shows: items with Visible false are left out, and each
        /// remaining item, in list order, is wrapped together with the caller's attributes.
        /// Example: three items with the second one hidden give a collection of two descriptors.
        /// </summary>
        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            //Create the Collection object to hold the properties
            List<PropertyDescriptor> propColl = new List<PropertyDescriptor>();

            //Loop through all the items stored in the Custom Class
            for (int i = 0; i < this.Count; i++)
            {
                CustomProperty Item = this[i];
                if (Item.Visible == false) continue;
                //Add each CustomProperty item to the property array
                propColl.Add(new CustomPropertyDescriptor(ref Item, attributes));
            }
            return new PropertyDescriptorCollection(propColl.ToArray());
        }

        /// <summary>
        /// Passing true bypasses this custom descriptor, so this overload returns the class's
        /// reflected properties rather than the stored items; only the attribute overload lists the
        /// items.
        /// </summary>
        public PropertyDescriptorCollection GetProperties()
        {
            return TypeDescriptor.GetProperties(this, true);
        }

        /// <summary>
        /// Every descriptor's owner is the collection itself, not the individual CustomProperty it
        /// wraps.
        /// </summary>
        public object GetPropertyOwner(PropertyDescriptor pd)
        {
            return this;
        }

        #endregion
    }

    /// <summary>
    /// Holds one displayed value. Name, display name, category, type, read-only and visibility are
    /// fixed at construction; only Value and Dirty can change afterwards.
    /// </summary>
    public class CustomProperty
    {
        private Type type;
        private string sName = string.Empty;
        private string sDisplayName = string.Empty;
        private string sCategory = string.Empty;
        private bool bReadOnly = false;
        private bool bVisible = true;
        private object objValue = null;

        private bool bDirty = false;

        /// <summary>
        /// bReadOnly defaults to true here, so an item is read-only unless the caller passes false;
        /// the field initializers above are always overwritten by this constructor.
        /// </summary>
        public CustomProperty(string sName, string sDisplayName, string sCategory, object value, Type type, bool bReadOnly = true, bool bVisible = true)
        {
            this.sName = sName;
            this.sDisplayName = sDisplayName;
            this.sCategory = sCategory;
            this.objValue = value;
            this.type = type;
            this.bReadOnly = bReadOnly;
            this.bVisible = bVisible;
        }

        /// <summary>
        /// Type of the value to be stored in this class
        /// </summary>
        public Type Type
        {
            get { return type; }
        }

        public bool ReadOnly
        {
            get { return bReadOnly; }
        }

        /// <summary>
        /// Setting Value does not change this flag; callers set and clear it themselves.
        /// </summary>
        public bool Dirty
        {
            get { return bDirty; }
            set { bDirty = value; }

        }

        public string Name
        {
            get { return sName; }
        }

        public string DisplayName
        {
            get { return sDisplayName; }
        }

        public string Category
        {
            get { return sCategory; }
        }

        public bool Visible
        {
            get { return bVisible; }
        }

        public object Value
        {
            get { return objValue; }
            set { objValue = value; }
        }

    }
}
