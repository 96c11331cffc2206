/*
 * Wraps any object as a BaseDataItem, exposing it through both ValueObj and the overridden Item
 * property.
 */
using System;
using System.Xml.Serialization;

namespace BaseData
{
	/// <summary>
	/// Generic ValueObj
	/// </summary>
	[Serializable]
	public class ValueObject : BaseDataItem, ICloneable
	{
		private object valueObj;

		public object ValueObj
		{
			get { return valueObj; }
			set { valueObj = value; }
		}

		[XmlIgnore]
		public override object Item
		{
			get { return ValueObj; }
			set { ValueObj = value; }
		}
		public ValueObject() : base()
		{
		}
		public ValueObject(object value)
		{
			ValueObj = value;
		}
		/// <summary>
		/// The value is cloned when it implements ICloneable; otherwise the copy shares the same
		/// object reference.
		/// </summary>
		protected ValueObject(ValueObject obj)
		{
			valueObj = obj.valueObj;
			ICloneable tempClone = obj.valueObj as ICloneable;
			if(tempClone != null)
			{
				valueObj = tempClone.Clone();
			}
		}
		#region ICloneable Members

		public object Clone()
		{
			return new ValueObject(this);
		}

		#endregion
	}
}
