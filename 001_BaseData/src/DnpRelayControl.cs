using System;
using System.ComponentModel;
using BaseData.Dnp;
using System.Xml.Serialization;

namespace BaseData
{
	/// <summary>
	/// Represents relay information for a binary output block
	/// </summary>
	[Serializable]
	[XmlType(TypeName = "RelayCtl")]
	public class DnpRelayControl : ICloneable, IEquatable<DnpRelayControl>
	{
		/// <summary>
		/// Each field below starts at the default value of its type. Properties that carry a
		/// DefaultValue equal to that value are left out of the XML written by XmlSerializer.
		/// </summary>
		APRelayType relayType = default(APRelayType);
		byte controlCode = default(byte);
		byte count = default(byte);
		UInt32 onTime = default(UInt32);
		UInt32 offTime = default(UInt32);
		ControlStatus status = default(ControlStatus);

		/// <summary>
		/// Initialize a new instance of the DnpRelayControl class
		/// </summary>
		public DnpRelayControl()
		{
			RelayType = APRelayType.None; //<-- need to initialize due to a bug with Default Attribute work around
		}

		/// <summary>
		/// Initialize a new instance of the DnpRelayControl class
		/// </summary>
		/// <param name="type">APRelayType class specified</param>
		/// <param name="count">Specified the count number</param>
		/// <param name="onTime">Specified the on time</param>
		/// <param name="offTime">Specified the off time</param>
		public DnpRelayControl(APRelayType type, Byte count, UInt32 onTime, UInt32 offTime)
		{
			// ControlCode and Status are not parameters here, so they keep their field defaults.
			RelayType = type;
			Count = count;
			OnTime = onTime;
			OffTime = offTime;
		}

		/// <summary>
		/// Initialize a new instance of the DnpRelayControl class
		/// </summary>
		/// <param name="obj">Initialize class for the specified object</param>
		protected DnpRelayControl(DnpRelayControl obj)
		{
			// A null source is rejected before any field is read.
			if (obj == null)
				throw new ArgumentNullException("obj");

			// Every property is copied, so a clone compares equal to its source under Equals.
			RelayType = obj.RelayType;
			ControlCode = obj.ControlCode;
			Count = obj.Count;
			OnTime = obj.OnTime;
			OffTime = obj.OffTime;
			Status = obj.Status;
		}

		/// <summary>
		/// Relay control object type
		/// </summary>
		[System.ComponentModel.Description("Relay control object type")]
		[DefaultValue(APRelayType.None)]
		[XmlAttribute(AttributeName = "Type")]
		public APRelayType RelayType
		{
			get
			{ return relayType; }
			set
			{ relayType = value; }
		}

		/// <summary>
		/// Relay control object control code
		/// </summary>
		[XmlAttribute]
		[DefaultValue(typeof(Byte), "0")]
		[System.ComponentModel.Description("Relay control object control code")]
		public Byte ControlCode
		{
			get
			{ return controlCode; }
			set
			{ controlCode = value; }
		}

		/// <summary>
		/// Relay control object control count
		/// </summary>
		[System.ComponentModel.Description("Relay control object control count")]
		[XmlAttribute]
		[DefaultValue(typeof(Byte), "0")]
		public Byte Count
		{
			get
			{ return count; }
			set
			{ count = value; }
		}

		/// <summary>
		/// Relay control object control on time
		/// </summary>
        [DefaultValue(typeof(UInt32), "0")]
		[XmlAttribute]
		[System.ComponentModel.Description("Relay control object control on time")]
		public UInt32 OnTime
		{
			get
			{ return onTime; }
			set
			{ onTime = value; }
		}

		/// <summary>
		/// Relay control object control off time
		/// </summary>
		[XmlAttribute]
		[System.ComponentModel.Description("Relay control object control off time")]
		[DefaultValue(typeof(UInt32), "0")]
		public UInt32 OffTime
		{
			get
			{ return offTime; }
			set
			{ offTime = value; }
		}

        /// <summary>
        /// Relay control object control status (RTU simulation)
        /// </summary>
        [XmlAttribute]
        [DefaultValue(typeof(ControlStatus), "Success")]
        [System.ComponentModel.Description("Relay control object control status (RTU simulation)")]
        public ControlStatus Status
        {
            get
            { return status; }
            set
            { status = value; }
        }

		#region [ ICloneable Members ]

		/// <summary>
		/// Create a copy of the object
		/// </summary>
		/// <returns>Return a copy of the object</returns>
		public object Clone()
		{
			return new DnpRelayControl(this);
		}

		#endregion

		#region [ IEquatable Members ]

		/// <summary>
		/// Compares two instances of the DnpRelayControl class to determine if they are the same
		/// </summary>
		/// <param name="other">The other instance of the DnpRelayControl to compare</param>
		/// <returns>true if the two instances are the same, otherwise false</returns>
		public bool Equals(DnpRelayControl other)
		{
			// Compares all six values, which are the same ones the copy constructor transfers.
			return this.RelayType == other.RelayType &&
				this.ControlCode == other.ControlCode &&
				this.Count == other.Count &&
				this.OnTime == other.OnTime &&
				this.OffTime == other.OffTime &&
                this.Status == other.Status;
		}

		#endregion
	}
}
