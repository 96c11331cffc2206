/*
 * Holds one network adaptor name, written as an XML attribute rather than an element. Clone
 * returns a new LanOptions built by the copy constructor, which copies the name as is, including
 * null.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace BaseData
{
    /// <summary>
    /// Time Serve client options when LAN is selected for the interface type
    /// </summary>
    [Serializable]
    public class LanOptions : ICloneable
    {
        private string nic; 
	
        [Category("LAN Options")]
        [DisplayName("Network Adaptor")]
        [Description("Select the network adaptor to monitor.  Requires Administrator privileges.")]
        [XmlAttribute]
        public string Nic { get { return nic; } set { nic = value; } }
  	
        public LanOptions()
        {
        }

        protected LanOptions(LanOptions obj)
        {
            if (obj == null) throw new ArgumentNullException("obj");
            this.Nic = obj.Nic;
        }

        #region ICloneable Members

        public object Clone()
        {
            return new LanOptions(this);
        }

        #endregion
    }
}
