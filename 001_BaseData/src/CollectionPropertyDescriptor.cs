/*
 * Exposes one element of an IList<T> to a property grid as a property named by its index in
 * brackets, such as "[2]". Reads and writes go straight to the list slot and ignore the component
 * argument. The property type, display name, description and default attributes come from the
 * element's runtime type each time they are requested, so the index must stay in range and the
 * slot must be non-null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace BaseData
{
    public class CollectionPropertyDescriptor<T> : PropertyDescriptor
    {
        private IList<T> collection;
        private IList<T> Collection { get { return collection; } }
        private int idx;
        private int Idx { get { return idx; } set { idx = value; } }
        private TypeConverter typeConverter;
        private TypeConverter TypeConverter { get { return typeConverter; } set { typeConverter = value; } }
        private Attribute[] attrs;
        private Attribute[] Attrs { get { return attrs; } set { attrs = value; } }

        /// <summary>
        /// The name is the bracketed index, so idx 3 gives "[3]"; no converter or attributes are
        /// supplied, so both fall back to the defaults below.
        /// </summary>
        public CollectionPropertyDescriptor(IList<T> collection, int idx)
            : base("[" + idx.ToString() + "]", null)
        {
            this.collection = collection;
            this.Idx = idx;
        }

        public CollectionPropertyDescriptor(IList<T> collection, int idx, TypeConverter typeConverter, Attribute[] attrs)
            : base("[" + idx.ToString() + "]", attrs )
        {
            this.collection = collection;
            this.Idx = idx;
            this.TypeConverter = typeConverter;
            this.Attrs = attrs;
        }

        public override TypeConverter Converter
        {
            get
            {
                // Without a supplied converter, the base PropertyDescriptor chooses one.
                if (typeConverter == null)
                    return base.Converter;
                return typeConverter;
            }
        }

        public override Type ComponentType 
        { 
            get 
            { 
                return collection.GetType(); 
            } 
        }
        public override bool IsReadOnly { get { return false; } }
        public override Type PropertyType 
        {
            get
            {
                return Collection[Idx].GetType();
            }
        }
        public override bool CanResetValue(object component) { return true; }
        public override object GetValue(object component)
        {
            return Collection[Idx];
        }
        /// <summary>
        /// CanResetValue returns true, but a reset does nothing, so a grid reset leaves the element
        /// unchanged.
        /// </summary>
        public override void ResetValue(object component) { }
        public override void SetValue(object component, object value)
        {
            // The cast throws InvalidCastException if value is not a T; the write replaces the
            // slot in the caller's own list.
            collection[idx] = (T)value;
        }

        public override bool ShouldSerializeValue(object component) { return true; }
        public override AttributeCollection Attributes
        {
            get
            {
                // Supplied attributes replace, rather than add to, those of the element's type.
                if (this.Attrs != null)
                    return new AttributeCollection(this.Attrs);
                else
                    return TypeDescriptor.GetAttributes(Collection[Idx]);
            }
        }
        public override string DisplayName
        {
            get
            {
                return Collection[Idx].GetType().Name;
            }
        }

        public override string Description
        {
            get
            {
                return Collection[Idx].GetType().Name;
            }
        }
        public override string Name
        {
            get { return "[" + idx.ToString() + "]"; }
        }
    }
}
