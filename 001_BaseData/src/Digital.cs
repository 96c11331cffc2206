using System;
using System.Collections.Specialized;

namespace BaseData
{
	/// <summary>
	/// Used to serialize, deserialize, and clone a BitVector32
	/// </summary>
	[Serializable]
	public class DigitalData : BaseDataItem, ICloneable
	{
		private BitVector32 data;

		/// <summary>
		/// default constructor
		/// </summary>
		public DigitalData()
		{
			data = new BitVector32(0);
		}

		/// <summary>
		/// initializes bit vecor with the passed in data
		/// </summary>
		/// <param name="data"></param>
		public DigitalData( uint data )
		{
			// The uint is cast to int to keep all 32 bits, so values above int.MaxValue become
			// negative but keep the same bit pattern.
			this.data = new BitVector32( (int)data);
		}

		// deep copy constructor for clone
		protected DigitalData( DigitalData obj )
		{
			if ( obj == null )
				throw new ArgumentNullException("obj");

			// BitVector32 is a struct, so this assignment copies the bits.
			this.data = obj.Data;
		}

		/// <summary>
		/// Accessor to get the bit vector
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public BitVector32 Data { get { return data; } set { data = value; } }

		/// <summary>
		/// Accessor to the bit vector data - is serialized, but not intended for
		/// view to display.
		/// </summary>
		[System.Xml.Serialization.XmlAttribute]
		public int DataVector
		{
			get { return data.Data; }
			// This is the XML-serialized form of the bits, stored as a signed int attribute.
			set { data = new BitVector32( value ); }
		}

		#region Member Functions

		/// <summary>
		/// Equals of the internal bit vector
		/// </summary>
		/// <param name="Object">The object.</param>
		/// <returns></returns>
		public override bool Equals(object Object)
		{
			if (Object == null)
			{
				return false;
			}
			DigitalData objectP = Object as DigitalData;
			if (objectP == null)
			{
				return false;
			}
			return this.Data.Equals(objectP.Data);
		}

		/// <summary>
		/// The hashcode of the internal bit vector
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode()
		{
			return this.Data.GetHashCode();
		}

		#endregion

		/// <summary>
		/// Override of the base data item - returns the object and 
		/// sets the object.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public override object Item
		{
			get { return this; } 
			set 
			{ 
				DigitalData temp = value as DigitalData;
				if( temp == null )
					throw new ArgumentException( "Invalid parameter type." );

				// Copies the bit vector by value, so later changes to the source do not affect
				// this object.
				this.Data = temp.Data;
			}
		}

		#region ICloneable Members

		public object Clone()
		{
			return new DigitalData( this );
		}

		#endregion
	}

	/// <summary>
	/// Wrapper class for Missile Control Discretes - holds the status
	/// and change bit vectors - also used to send the "Ready" and "Test" signals over
	/// the LAN.
	/// </summary>
	[Serializable]
	public class McdData : BaseDataItem, ICloneable
	{
		private DigitalData status;
		private DigitalData change;

		/// <summary>
		/// Default constructor. Creates and initializes data members
		/// </summary>
		public McdData()
		{
			status = new DigitalData();
			change = new DigitalData();
		}

		/// <summary>
		/// Constructor which intializes the data memebers
		/// with the passed in values
		/// </summary>
		/// <param name="status"> status of Mcd</param>
		/// <param name="change">change of Mcd</param>
		public McdData( uint status, uint change )
		{
			this.status = new DigitalData( status );
			this.change  = new DigitalData( change );
		}

		// deep copy constructor for clone
		protected McdData( McdData obj )
		{
			// The status and change parts are cloned so the copy owns separate DigitalData
			// instances. A null source throws NullReferenceException rather than
			// ArgumentNullException.
			this.status = (DigitalData) obj.status.Clone();
			this.change = (DigitalData) obj.change.Clone();
		}

		/// <summary>
		/// Accessor for the Digital status
		/// </summary>
		public DigitalData Status { get { return status; } set { status = value; } }

		/// <summary>
		/// Accessor for the Digital change
		/// </summary>
		public DigitalData Change { get { return change; } set { change = value; } }

		#region Member Functions

		/// <summary>
		/// Equals of the data members
		/// </summary>
		/// <param name="Object">The object.</param>
		/// <returns></returns>
		public override bool Equals(object Object)
		{
			if (Object == null)
			{
				return false;
			}
			McdData objectP = Object as McdData;
			if (objectP == null)
			{
				return false;
			}
			return this.Status.Equals(objectP.Status) && this.Change.Equals( objectP.Change );
		}

		/// <summary>
		/// The hashcode of the data members
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode()
		{
			// XOR of the two hashes means equal status and change vectors hash to zero, and
			// swapping them gives the same hash.
			return this.Status.GetHashCode() ^ this.Change.GetHashCode();
		}

		#endregion

		/// <summary>
		/// Override of the base data item - returns the object and 
		/// sets the object.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public override object Item
		{
			get 
			{ 
				return this; 
			} 
			set 
			{ 
				McdData temp = value as McdData;
				if( temp == null )
					throw new ArgumentException("Invalid parameter type.");

				// Unlike DigitalData.Item, this stores the source's DigitalData references, so
				// both objects share the same status and change instances afterward.
				this.status = temp.Status;
				this.change  = temp.Change;
			}
		}

		#region ICloneable Members

		public object Clone()
		{
			return new McdData( this );
		}

		#endregion
	}
}
