using System;

namespace BaseData
{
	/// <summary>
	/// Container Class to hold all configuration data necessary to configure
	/// a terminal server
	/// </summary>
	[Serializable]
	public class TSOptionData : ICloneable
	{
		/// <summary>
		/// CONSTRUCTOR for the TSOptions
		/// </summary>
		public TSOptionData()
		{
			// All four parts are created so the Clone copy constructor, which dereferences each
			// one, works on a default instance.
			Options    = new TSOptions();
			PointInfo  = new TSPointInfo();
			this.PortOptions = new PortOptions();
			this.LanOptions     = new LanOptions();
		}

		/// <summary>
		/// Constructor - initializes all fields to the passed in values
		/// </summary>
		/// <param name="options"></param>
		/// <param name="pointInfo"></param>
		/// <param name="portOptions"></param>
		/// <param name="lanOptions"></param>
		public TSOptionData(TSOptions options, 
							TSPointInfo pointInfo,
							PortOptions portOptions,
							LanOptions lanOptions)
		{
			// References are stored as given, without copying, and null is accepted; cloning such
			// an instance throws NullReferenceException.
			this.Options     = options;
			this.PointInfo  = pointInfo;
			this.PortOptions = portOptions;
			this.LanOptions     = lanOptions;
		}

		#region accessors

		/// <summary>
		/// Accessor for the terminal Options
		/// </summary>
		public TSOptions Options { get { return this.options;  } set { this.options = value;  } }

		/// <summary>
		/// Accessor for the terminal Point Info
		/// </summary>
		public TSPointInfo PointInfo { get { return this.pointInfo;  } set { this.pointInfo = value;  } }

		/// <summary>
		/// Accessor for the terminal Port Options
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public PortOptions PortOptions { get { return this.portOptions;  } set { this.portOptions = value;  } }

		/// <summary>
		/// Accessor for the terminal LAN Options
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public LanOptions LanOptions { get { return this.lanOptions;  } set { this.lanOptions = value;  } }

		#endregion

		#region fields

		private TSOptions options;
		private TSPointInfo pointInfo;
		private PortOptions portOptions;
		private LanOptions lanOptions;

		#endregion

        protected TSOptionData( TSOptionData obj )
        {
            if ( obj == null )
                throw new ArgumentNullException("obj");

            // Each part is cloned, so the copy shares no option objects with the source.
            // Subscribers to OptionsChanged are not carried over.
            Options = (TSOptions)obj.Options.Clone();
            PointInfo = (TSPointInfo)obj.PointInfo.Clone();
            this.PortOptions = (PortOptions)obj.PortOptions.Clone();
            this.LanOptions = (LanOptions)obj.LanOptions.Clone();
        }


        /// <summary>
        /// event that is rigered in On ChangedRaiseEvent 
        /// </summary>
        public event EventHandler	OptionsChanged;

        /// <summary>
        /// method to rasie event that all options has been changed
        /// </summary>
        public void OnRaiseChangedEvent()
        {
            // Raised only when called explicitly; the setters above never raise it.
            if( OptionsChanged != null )
            {
                OptionsChanged( this, new EventArgs() );
            }
        }

        #region ICloneable Members

        public object Clone()
        {
            return new TSOptionData( this );
        }

		#endregion
	}
}
