using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace BaseData
{
    /// <summary>
    /// PortOptions stores the serial port settings.
    /// Basically a wrapper around the two COM port names and any
    /// other properties that are used to specify how to open the
    /// serial ports.
    /// </summary>
    [Serializable]
    public class PortOptions : System.ICloneable
    {
        /// <summary>
        /// Each setting is written as an XML attribute when serialized. The Category, DisplayName
        /// and Description attributes control how the setting appears in a property grid.
        /// </summary>
        private string portA;
        private string portB;
        private bool aseDevicesOnly;

        /// <summary>
        /// Get/set the channel A COM port.
        /// </summary>
        [XmlAttribute]
        [Category("Port Options")]
        [DisplayName("Port A")]
        [Description("Select Channel A Communications Port")]
        public string PortA
        {
            get { return portA; }
            set { portA = value; }
        }

        /// <summary>
        /// Get/set the channel B COM port.
        /// </summary>
        [Description("Select Channel B Communications Port")]
        [XmlAttribute]
        [Category("Port Options")]
        [DisplayName("Port B")]
        public string PortB
        {
            get { return portB; }
            set { portB = value; }
        }

        /// <summary>
        /// Get/set whether to display only the vendor's own ports.
        /// </summary>
        [XmlAttribute]
        [Description("Allow only the selection of Norvane ports.")]
        [Category("Port Options")]
        [DisplayName("Show Norvane Ports Only")]
        public bool AseDevicesOnly
        {
            get {
                return aseDevicesOnly;
            }
            set {
                aseDevicesOnly = value;
            }
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public PortOptions()
        {
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="obj">the copy</param>
        protected PortOptions(PortOptions obj)
        {
            if (obj == null)
            {
                throw new System.ArgumentNullException("obj");
            }
            // Port names are strings, which are immutable, so copying the references is enough for
            // an independent copy.
            portA = obj.PortA;
            portB = obj.PortB;
            this.aseDevicesOnly = obj.AseDevicesOnly;
        }

        #region ICloneable Members

        /// <summary>
        /// Returns a new PortOptions with the same port names and filter setting, built through the
        /// protected copy constructor.
        /// </summary>
        public object Clone()
        {
            return new PortOptions(this);
        }

        #endregion
    }
}
