/*
 * Wraps a ByteCollection as a BaseDataItem so byte data can travel through the untyped Item
 * property; cloning copies the bytes, while assigning Item shares them.
 */
using System;
using System.Xml.Serialization;

namespace BaseData
{
	[Serializable]
	public class ByteVector : BaseDataItem, ICloneable, IEquatable<ByteVector>
	{
		private ByteCollection items;

		#region Access methods

		public ByteCollection Items
		{
			get { return items; }
		}

		#endregion

		#region Constructor

		public ByteVector() : base()
		{
			items = new ByteCollection();
		}

		public ByteVector(byte[] value) : base()
		{
			items = new ByteCollection(value);
		}

		protected ByteVector(ByteVector obj) : base()
		{
			if (obj == null)
				throw new ArgumentNullException("obj");
			// Cloning gives this vector its own ByteCollection, so later edits to either vector
			// stay separate.
			items = (ByteCollection)obj.Items.Clone();
		}

		#endregion

		#region Implement ICloneable interface

		public object Clone()
		{
			return new ByteVector(this);
		}

		#endregion

		#region Access methods

		[XmlIgnore]
		public override object Item
		{
			get { return this; }
			set
			{
				// Any value that is not a ByteVector, null included, gives ArgumentException.
				ByteVector other = value as ByteVector;
				if (other == null)
					throw new ArgumentException("Invalid parameter type.");
				// Takes the other vector's ByteCollection instance, not a copy, so both vectors
				// then share one list and its events.
				items = other.Items;
			}
		}

		#endregion

		#region Implement IEquatable

		public bool Equals(ByteVector other)
		{
			return this.Items.Equals(other.Items);
		}

		#endregion
	}

}
