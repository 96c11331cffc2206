using System;
using System.Windows.Forms;
using System.Globalization;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace BaseData
{
	/// <summary>
	/// VelroNex class is an "adapter" for DateTime class to make queuing and serialization
	///     couple of orders of magnitude more efficient. DateTime class is pretty fat too heavy 
	///     object to pass around in the system that generates millions of timestamps per second.
	/// </summary>
	[Serializable]
	public class VelroNex : IComparable<VelroNex>, ICloneable
	{
		/// class attributes
		
		/// <summary>
		/// Internal .NET Date and Time representation
		/// </summary>
		private DateTime dateTime;

		/// Static variables

		/// Static instance of precise DateTime implementation where precise
		///     time components can be retrieved in microseconds resolution.
		static private DateTimePrecise DateTimePrecise = new DateTimePrecise( 10 );

		/// Static TimeSpan (precise one) that is set in SetDateTime
		static private TimeSpan TimeAdjustment = new TimeSpan( );

		/// Members

		public VelroNex( )
		{
			// The shared offset set by SetDateTime is applied so every new timestamp follows the
			// adjusted clock rather than the raw system clock.
			DateTime = DateTimePrecise.Now + TimeAdjustment;
		}

		/// <summary>
		/// Passing true yields a UTC-based stamp; the same offset is added either way, so the
		/// offset must have been computed against the matching clock kind.
		/// </summary>
		public VelroNex( bool utc )
		{
			if ( utc == true )
				DateTime = DateTimePrecise.UtcNow + TimeAdjustment;
			else
				DateTime = DateTimePrecise.Now + TimeAdjustment;
		}

		public VelroNex( DateTime dateTime )
		{
			DateTime = dateTime;
		}

		/// <summary>
		/// Out-of-range components do not throw; the stamp falls back to DateTime.MinValue, which
		/// callers can detect with IsMinValue.
		/// </summary>
		public VelroNex( int year, int month, int day, int hour, int minute, int seconds, int milliseconds )
		{
			try
			{
				DateTime = new DateTime(year, month, day, hour, minute, seconds, milliseconds);
			}
			catch(System.ArgumentOutOfRangeException)
			{
				DateTime = DateTime.MinValue;
			}
		}

		// Copy constructor for Clone()
		protected VelroNex( VelroNex obj )
		{
			if ( obj == null )
				throw new ArgumentNullException("obj");

			// DateTime is a value type, so assigning the field gives the clone an independent
			// copy.
			this.dateTime = obj.dateTime;
		}

		// Overloaded DateTime  + TimeSpan operator - generates AseTimeDate object with adjusted time
		//     which is also the "new" hi resolution time
		public static VelroNex operator+( VelroNex dateTime, VelroNexSpan timeSpan )
		{
			if ( dateTime == null )
				throw new ArgumentNullException("dateTime");

			if ( timeSpan == null )
				throw new ArgumentNullException("timeSpan");

			// A new object is returned and the operands are left unchanged, unlike Add and
			// Subtract, which modify this instance.
			return new VelroNex( dateTime.DateTime + timeSpan.TimeSpan );
		}

		// Overloaded DateTime  - TimeSpan operator - generates AseTimeDate object with adjusted time
		//     which is also the "new" hi resolution time
		public static VelroNex operator-( VelroNex dateTime, VelroNexSpan timeSpan )
		{
			if ( dateTime == null )
				throw new ArgumentNullException("dateTime");

			if ( timeSpan == null )
				throw new ArgumentNullException("timeSpan");

			return new VelroNex( dateTime.DateTime - timeSpan.TimeSpan );
		}

		/// <summary>
		/// Gets/Sets internal .NET DateTime representation of the VelroNex object
		/// </summary>
		public DateTime DateTime 
		{ 
			get 
			{
				return dateTime;
			}
			set
			{
				dateTime = value;
			}
		}
		
		/// adds TimeSpan object to this object
		public void Add( VelroNexSpan ts )
		{
			if ( ts == null )
				throw new ArgumentNullException("ts");

			// Modifies this instance in place; any holder of the same reference sees the change.
			DateTime += ts.TimeSpan;
		}

		/// subtracts TimeSpan object from this object
		/// 
		public void Subtract( VelroNexSpan ts )
		{
			if ( ts == null )
				throw new ArgumentNullException("ts");

			DateTime -= ts.TimeSpan;
		}	

		/// <summary>
		/// Converts to locale date.
		/// </summary>
		/// <returns>String date</returns>
		public string LocaleDate()
		{
			return DateTime.ToString( "d", CultureInfo.CurrentCulture );
		}

		/// <summary>
		/// Converts to locale date and time.
		/// </summary>
		/// <returns>String date and time</returns>
		public string LocaleDateTime()
		{
			// The culture's long time pattern is forced to a 24-hour clock: "h" becomes "H" and
			// AM/PM designators ("t") are removed. For example, "h:mm:ss tt" becomes "H:mm:ss".
			string format = String.Format( "{0} {1}",
				CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern,
				CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern.Replace( "h", "H" ).Replace( "t", "" ).Trim() );

			return DateTime.ToString( format, CultureInfo.CurrentCulture );
		}

		/// <summary>
		/// Converts to locale date and time with millisecond.
		/// </summary>
		/// <returns>String date and time with millisecond</returns>
		public string LocaleDateTimeMS()
		{
			// Same 24-hour conversion as LocaleDateTime, with ".fff" appended to show
			// milliseconds, such as "13:05:09.042".
			string format = String.Format( "{0} {1}.fff",
				CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern,
				CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern.Replace( "h", "H" ).Replace( "t", "" ).Trim() );

			return DateTime.ToString( format, CultureInfo.CurrentCulture );
		}

		/// <summary>
		/// Converts to locale time.
		/// </summary>
		/// <returns>String time</returns>
		public string LocaleTime()
		{
			string format = String.Format( "{0}",
				CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern.Replace( "h", "H" ).Replace( "t", "" ).Trim() );

			return DateTime.ToString( format, CultureInfo.CurrentCulture );
		}

		/// <summary>
		/// Converts to locale time with millisecond.
		/// </summary>
		/// <returns>String time.</returns>
		public string LocaleTimeMS()
		{
			string format = String.Format( "{0}.fff",
				CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern.Replace( "h", "H" ).Replace( "t", "" ).Trim() );

			return DateTime.ToString( format, CultureInfo.CurrentCulture );
		}

		/// <summary>
		/// Converts to locale time without hours, with millisecond.
		/// </summary>
		/// <returns>String time.</returns>
		public string LocaleShortTimeMS()
		{
			// The pattern is lowercased before the hour part is removed, so "HH:" also matches.
			// For example, "h:mm:ss tt" becomes "mm:ss" and then "mm:ss.fff".
			string format = String.Format( "{0}.fff",
				CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern.ToLower().Replace( "hh:", "" ).Replace( "h:", "" ).Replace( "t", "" ).Trim() );

			return DateTime.ToString( format, CultureInfo.CurrentCulture );
		}

		/// <summary>
		/// Converts to minute and second.
		/// </summary>
		/// <returns>String time.</returns>
		public string LocaleTimeMinuteSecond()
		{
			return DateTime.ToString( "mm:ss", CultureInfo.CurrentCulture );
		}

		/// <summary>
		/// Converts to minute and second with millisecond.
		/// </summary>
		/// <returns>String time.</returns>
		public string LocaleTimeMinuteSecondMS()
		{
			return DateTime.ToString( "mm:ss.fff", CultureInfo.CurrentCulture );
		}

		/// <summary>
		/// Equals the specified object.
		/// </summary>
		/// <param name="Object">The object.</param>
		/// <returns>Bool for the comparison</returns>
		public override bool Equals(object Object)
		{
			if (Object == null)
			{
				return false;
			}
			VelroNex ztp = Object as VelroNex;
			if (ztp == null)
			{
				return false;
			}
			// Equality compares only the wrapped DateTime, so it stays consistent with
			// GetHashCode.
			return this.DateTime.Equals(ztp.DateTime);
		}

		/// <summary>
		/// Gets the hash code.
		/// </summary>
		/// <returns>Int of the hash</returns>
		public override int GetHashCode()
		{
			return this.DateTime.GetHashCode();
		}

		/// <summary>
		/// Compares DateTime to MinValue.
		/// </summary>
		/// <returns>TRUE = Equal, FALSE = Not equal</returns>
		public bool IsMinValue()
		{
			return (this.DateTime == DateTime.MinValue);
		}

		/// <summary>
		/// Compares DateTime to MaxValue.
		/// </summary>
		/// <returns>TRUE = Equal, FALSE = Not equal</returns>
		public bool IsMaxValue()
		{
			return (this.DateTime == DateTime.MaxValue);
		}

		/// <summary>
		/// Sets the DateTime to the specified UTC.
		/// </summary>
		/// <param name="utc">BOOL for UTC time</param>
		/// <param name="dateTime">DateTime Object</param>
		public static void SetDateTime(bool utc, VelroNex dateTime)
		{
			if (utc == true)
			{
				// The offset is the target time minus the current precise clock. Later
				// constructors add it back, so they report times as if the clock had been set to
				// the given value at this moment. It applies process-wide to all instances.
				TimeAdjustment = dateTime.DateTime - DateTimePrecise.UtcNow;
			}
			else
			{
				TimeAdjustment = dateTime.DateTime - DateTimePrecise.Now;
			}
		}

		#region IComparable<VelroNex> Members

			/// <summary>
			/// Compares to.
			/// </summary>
			/// <param name="other">The other.</param>
			/// <returns>Int for the date comparison</returns>
			public int CompareTo(VelroNex other)
			{
				if (other == null)
					throw new ArgumentNullException("other");

				// Null is rejected here instead of being ordered first, so sorting a list that
				// contains nulls throws.
				return this.DateTime.CompareTo(other.DateTime);
			}

		#endregion

		#region ICloneable Members

			/// <summary>
			/// Clones this instance.
			/// </summary>
			/// <returns>The object of the date time</returns>
			public object Clone()
			{
				return new VelroNex( this );
			}

		#endregion

	}

	/// <summary>
	///  VelroNexSpan class is an "adapter" for TimeSpan class to make queueing and serialization
	///      potentially more efficient.
	/// </summary>
	[Serializable]
	public class VelroNexSpan : ICloneable
	{
		private TimeSpan timeSpan;

		public VelroNexSpan( )
		{}
	
		public VelroNexSpan( TimeSpan timeSpan )
		{
			TimeSpan = timeSpan;
		}

		public VelroNexSpan( int day, int hour, int minute, int seconds, int milliseconds)
		{
			TimeSpan = new TimeSpan(day, hour, minute, seconds, milliseconds);
		}

		public VelroNexSpan( long milliseconds )
		{
			// One millisecond is 10,000 ticks, so 5 ms becomes 50,000 ticks. Very large inputs can
			// overflow the long multiplication.
			TimeSpan = new TimeSpan( milliseconds * 1000 * 10 ); //convert milli. to tick
		}

		// protected copy constructor for Clone()
		protected VelroNexSpan( VelroNexSpan obj )
		{
			this.timeSpan = obj.timeSpan;
		}

		/// <summary>
		/// Gets or sets the time span.
		/// </summary>
		/// <value>Timespan of the NXML</value>
		[XmlIgnore]
		public TimeSpan TimeSpan 
		{ 
			get 
			{
				return timeSpan;
			}
			set
			{
				timeSpan = value;
			}
		}

		/// <summary>
		/// Gets or sets the time ticks.
		/// </summary>
		/// <value>Timespan of the NXML</value>
		[Browsable(false)]
		public long TimeTicks
		{ 
			get 
			{
				return TimeSpan.Ticks;
			}
			set
			{
				// TimeSpan itself is XML-ignored, so this tick count is the member that carries
				// the span through XML serialization.
				TimeSpan = new TimeSpan(value);
			}
		}

		/// <summary>
		/// Equals the specified object.
		/// </summary>
		/// <param name="Object">The object.</param>
		/// <returns>Bool for the timespan comparison</returns>
		public override bool Equals(object Object)
		{
			if (Object == null)
			{
				return false;
			}
			VelroNexSpan objectP = Object as VelroNexSpan;
			if (objectP == null)
			{
				return false;
			}
			return TimeSpan.Equals(objectP.TimeSpan);
		}

		/// <summary>
		/// Gets the hash code.
		/// </summary>
		/// <returns>Int for the timespan hash</returns>
		public override int GetHashCode()
		{
			return TimeSpan.GetHashCode();
		}

		#region ICloneable Members

			/// <summary>
			/// Clones this instance.
			/// </summary>
			/// <returns>The object of the timespan</returns>
			public object Clone()
			{
				return new VelroNexSpan( this );
			}

		#endregion

	}
}
