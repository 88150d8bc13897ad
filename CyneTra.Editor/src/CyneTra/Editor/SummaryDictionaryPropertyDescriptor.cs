/*
 * Exposes one entry of an IDictionary as a read-only property so that a PropertyGrid can show
 * dictionary contents. The property name is the key's ToString(). The value is looked up again on
 * every access rather than cached. Entries holding a (double, double, double) tuple are presented
 * as a TupleWrapper so the grid can expand them into Min, Max and Avg. All other values pass
 * through unchanged. The component argument is ignored throughout.
 */
using System;
using System.Collections;
using System.ComponentModel;

namespace CyneTra.Editor
{
    public class SummaryDictionaryPropertyDescriptor : PropertyDescriptor
    {
        IDictionary _dictionary;
        object _key;
        internal SummaryDictionaryPropertyDescriptor(IDictionary d, object key)
            : base(key.ToString(), null)
        {
            this._dictionary = d;
            this._key = key;
        }
        public override Type PropertyType
        {
            get
            {
                object value = this._dictionary[this._key];

                // PropertyType must report TupleWrapper for the same entries that GetValue wraps.
                // Otherwise the grid would choose the wrong converter for the wrapped object.
                if (value is ValueTuple<double, double, double>)
                {
                    return typeof(TupleWrapper);
                }

                return value.GetType();
            }
        }
        public override void SetValue(object component, object value)
        {
            this._dictionary[this._key] = value;
        }
        public override object GetValue(object component)
        {
            object value = this._dictionary[this._key];

            // A new TupleWrapper is built on each call, taking the tuple's items as min, max and
            // average in that order.
            if (value is ValueTuple<double, double, double> tuple)
            {
                return new TupleWrapper(tuple.Item1, tuple.Item2, tuple.Item3);
            }

            return value;
        }
        /// <summary>
        /// The grid treats the property as read-only, although SetValue still writes through to the
        /// dictionary if called directly.
        /// </summary>
        public override bool IsReadOnly
        {
            get { return true; }
        }
        public override Type ComponentType
        {
            get { return null; }
        }
        public override bool CanResetValue(object component)
        {
            return false;
        }
        public override void ResetValue(object component)
        {
        }
        public override bool ShouldSerializeValue(object component)
        {
            return false;
        }
    }
}
