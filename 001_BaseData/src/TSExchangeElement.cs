/*
 * Models one element of a protocol exchange: its direction, element type, a value and a misc bit
 * field, a repeat count, an optional link and a display format. Value and Misc are held as
 * AseTypeData but written to XML as plain long attributes, so the AseTypeData properties are
 * hidden from the grid and the serializer. The Is... methods decide which entry of the static
 * ComponentVector an element refers to, either through bits of Misc or through a 1-based value or
 * point index, depending on the type. TSExchangeElementTypeConverter uses this to build display
 * text.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Drawing.Design;

namespace BaseData
{
	/// <summary>
	/// Unique protocol task exchange element
	/// </summary>
	[Serializable]
	[XmlType(TypeName = "ExchangeElement")]
	[TypeConverter(typeof(TSExchangeElementTypeConverter))]
	[DefaultProperty("Type")]
	public class TSExchangeElement : ICloneable
	{
		private Direction 				direction;
		private ExchangeElementType 	exchangeElementType;
		private DisplayFormat			displayFormat;
		private AseTypeData 			misc;
		private AseTypeData 			data;
		private AseObjectId				objectId;
		private ulong					valueMask;
		private UInt32 					repeatCount;
		private string					link;
		private TSExchange				linkExchange;
		/// <summary>
		/// Shared by every element. While it is null, the converter shows no component names.
		/// </summary>
		private static TSComponentCollection componentVector;

		#region DefineProperties
		[XmlAttribute]
		public Direction Direction
		{
			get { return direction; }
			set { direction = value; }
		}
		[XmlAttribute(AttributeName="Type")]
		public ExchangeElementType ExchangeElementType
		{
			get { return exchangeElementType; }
			set { exchangeElementType = value; }
		}

		[XmlAttribute]
		public DisplayFormat DisplayFormat
		{
			get { return displayFormat; }
			set { displayFormat = value; }
		}
		
		[Browsable (false),XmlIgnore] // Not serialized directly, see XmlAttribute "Misc"
		public AseTypeData MiscTypeData
		{
			get { return misc; }
			set { misc = value; }
		}
		[XmlAttribute]
		public long Misc 
		{
			// Converts the AseTypeData to long and then narrows it to int, so only the low 32 bits
			// are kept and are returned sign-extended: a stored 0xFFFFFFFF reads back as -1.
			get { return (int)(long)MiscTypeData;}
			set { MiscTypeData = new AseTypeData(value,32);}
		}
		[XmlAttribute]
		public UInt32 RepeatCount
		{
			get { return repeatCount; }
			set { repeatCount = value; }
		}
		[Browsable (false),XmlIgnore] // Not serialized directly, see XmlAttribute "Value"
		public AseTypeData ValueTypeData
		{	get { return data; }
			set { data = value; }
		}
		[XmlAttribute]
		public long Value
		{	get { return (int)(long)ValueTypeData; }
			set { ValueTypeData = new AseTypeData(value,32); } 
		}
		[Browsable (false), XmlIgnore]
		public ulong ValueMask
		{
			get { return valueMask; }
			set { valueMask = value; }
		}
		[Browsable (false),XmlIgnore]
		public AseObjectId ObjectId
		{
			get { return objectId; }
			set { objectId = value; }
		}
		[XmlAttribute]
		public string Link
		{
			get { return link; }
			set { link = value; }
		}
		[Browsable (false),XmlIgnore]
		public TSExchange LinkExchange
		{
			get { return linkExchange; }
			set { linkExchange = value; }
		}

		[Browsable (false), XmlIgnore]
		public static TSComponentCollection ComponentVector
		{
			get { return componentVector; }
			set { componentVector = value; }
		}
		#endregion
		#region Constructors
		/// <summary>
		/// Defaults are a request constant shown in hex, with zero value and misc, one repetition
		/// and no link, so IsLinked is false.
		/// </summary>
		public TSExchangeElement()
		{
			Direction = BaseData.Direction.Req;
			ExchangeElementType = BaseData.ExchangeElementType.Constant;
			DisplayFormat = BaseData.DisplayFormat.Hex;
			MiscTypeData = new AseTypeData((long)0,32);
			ValueTypeData = new AseTypeData((long)0,32);
			ObjectId = new AseObjectId();
			RepeatCount = 1;
			Link = null;
		}

		/// <summary>
		/// The misc and value arguments are reduced to long and wrapped again, so the element holds
		/// new AseTypeData objects rather than the caller's.
		/// </summary>
		public TSExchangeElement(Direction direction, ExchangeElementType type, 
			AseTypeData misc, AseTypeData value, UInt32 valueMask, UInt32 repeatCount, DisplayFormat displayFormat)
		{
			Direction = direction;
			ExchangeElementType = type;
			DisplayFormat = displayFormat;
			MiscTypeData = new AseTypeData((long)misc,32);
			ValueTypeData = new AseTypeData((long)value,32);
			ObjectId = new AseObjectId();
			ValueMask = valueMask;
			RepeatCount	= repeatCount;
			Link = null;
		}

		/// <summary>
		/// Starts from the default constructor, so display format, repeat count, object id and link
		/// keep their defaults; only direction, type, value and misc are replaced.
		/// </summary>
		public TSExchangeElement(Direction direction, ExchangeElementType type, ulong data, UInt32 misc):this()
		{
			Direction = direction;
			ExchangeElementType = type;
			ValueTypeData = new AseTypeData(data);
			MiscTypeData = new AseTypeData((long)misc);
		}
		public TSExchangeElement(Direction direction, ExchangeElementType type, ulong data, UInt32 misc, UInt32 repeatCount, DisplayFormat displayFormat):this(direction, type, data, misc)
		{
			RepeatCount = repeatCount;
			DisplayFormat = displayFormat;
		}
		/// <summary>
		/// Value, misc and object id are deep-copied through their Clone methods. LinkExchange is
		/// copied by reference, so the clone and the source point at the same linked exchange.
		/// </summary>
		protected TSExchangeElement(TSExchangeElement obj)
		{
			if(obj == null)
				throw new ArgumentNullException("obj");
			Direction = obj.Direction;
			ExchangeElementType = obj.ExchangeElementType;
			DisplayFormat = obj.DisplayFormat;
			MiscTypeData = (AseTypeData)obj.MiscTypeData.Clone();
			ValueTypeData = (AseTypeData)obj.ValueTypeData.Clone();
			ObjectId = (AseObjectId)obj.ObjectId.Clone();
			valueMask = obj.valueMask;
			RepeatCount	= obj.RepeatCount;
			Link = obj.Link;
			LinkExchange = obj.LinkExchange;
		}
		#endregion
		#region ICloneable Members
		public Object Clone()
		{
			return new TSExchangeElement(this);
		}
		#endregion
		public bool IsLinked()
		{
			return Link != null && Link.Length > 0;
		}
		/// <summary>
		/// For the four types below, each bit of Misc marks one component: bit n set means the
		/// component at index n is referenced. Example: Misc 5 (binary 101) references components 0
		/// and 2, so index 1 returns false. All other types never reference a component by bits.
		/// </summary>
		public bool IsComponentReferenced(int componentIndex)
		{
			switch (ExchangeElementType) 
			{
				case ExchangeElementType.Constant:
				case ExchangeElementType.Optional:
				case ExchangeElementType.FillIn:
				case ExchangeElementType.OptionalId:
					return (Misc & (1 << componentIndex)) != 0;
			}
			return false;
		}

		/// <summary>
		/// Value indexes are 1-based, with 0 meaning none. For data and control types, value index
		/// 3 therefore matches component 2; every other type returns false.
		/// </summary>
		public bool IsComponentValue(int valueIndex, int componentIndex)
		{
			if(valueIndex == 0) 
				return false;

			switch (ExchangeElementType) 
			{
				case ExchangeElementType.Data:
				case ExchangeElementType.DigitalCtl:
				case ExchangeElementType.AnalogCtl:
				case ExchangeElementType.PulseCtl:
				case ExchangeElementType.DeadBand:
					return (valueIndex - 1) == componentIndex;
			}
			return false;
		}

		/// <summary>
		/// Point indexes follow the same 1-based rule for the types listed below. The three control
		/// types therefore match components both by value and by point.
		/// </summary>
		public bool IsComponentPoint(int pointIndex, int componentIndex)
		{
			if(pointIndex == 0) 
				return false;

			switch (ExchangeElementType) 
			{
				case ExchangeElementType.XAnalog:
				case ExchangeElementType.XDigital:
				case ExchangeElementType.XPulse:
				case ExchangeElementType.Exception:
				case ExchangeElementType.XMcd:
				case ExchangeElementType.DigitalCtl:
				case ExchangeElementType.AnalogCtl:
				case ExchangeElementType.PulseCtl:
				case ExchangeElementType.Soe:
				case ExchangeElementType.XDeadBand:
					return (pointIndex - 1) == componentIndex;
			}
			return false;
		}
	}
}
