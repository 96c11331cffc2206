using System.Collections.Generic;
using System.Linq;
using BaseData;
using BaseData.Dnp;

namespace Protocols.Dnp3
{
    /// <summary>
    /// The DNP3 application level data.
    /// </summary>
    public class ApplicationDnp3 : System.ICloneable
    {
        #region Properties
        // Only used if this was reassembled to pass up to application from transport. Ignored if 
        // trying to transmit an application object set.
        public TransportDnp3 Transport { get; set; }

        // Message fields (Read/Write)
        public APControl ApplicationControl { get; set; }
        public APFunction ApplicationFunction { get; set; }
        public Indications InternalIndications { get; set; }

        // Read only collection, must add objects within constructors or external to this class
        private DnpApplicationGroupCollection applicationObjects;
        /// <summary>
        /// No setter; objects are added by the constructors or through the returned collection.
        /// </summary>
        public DnpApplicationGroupCollection ApplicationObjects { get { return applicationObjects; } }
        #endregion

        #region Constructors
        public ApplicationDnp3()
        {
            Transport = new TransportDnp3();
            ApplicationFunction = APFunction.None;
            ApplicationControl = new APControl();
            applicationObjects = new DnpApplicationGroupCollection();
        }

        public ApplicationDnp3(TransportDnp3 transport)
            : this()
        {
            Transport = transport;
        }

        public ApplicationDnp3(TransportDnp3 transport, APControl applicationControl)
            : this(transport)
        {
            ApplicationControl = applicationControl;
        }
        
        // Same as used during parsing, so is the same as Unsolicited_Response
        public ApplicationDnp3(TransportDnp3 transport, APFunction applicationFunction, APControl applicationControl,
            Indications internalIndications, DnpApplicationGroupCollection applicationObjects) : this(transport, applicationControl)
        {
            this.ApplicationFunction = applicationFunction;
            this.InternalIndications = internalIndications;
            this.applicationObjects.AddRange(applicationObjects);
        }

        /// <summary>
        /// Forces control bits from the function: a response is marked solicited, an unsolicited
        /// response also requests a confirm.
        /// </summary>
        public ApplicationDnp3(APFunction applicationFunction, Indications internalIndications,
            DnpApplicationGroupCollection applicationObjects) : this()
        {
            this.ApplicationFunction = applicationFunction;
            this.InternalIndications = internalIndications;
            this.applicationObjects.AddRange(applicationObjects);
            // additional processing to ensure the correct bits are set
            switch (applicationFunction)
            {
                case APFunction.Response:
                    ApplicationControl.Uns = false;
                    break;
                case APFunction.Unsolicited:
                    ApplicationControl.Con = true;
                    ApplicationControl.Uns = true;
                    break;
            }
        }

        /// <summary>
        /// Deep-copies transport, control and objects so a clone can be changed without affecting
        /// the source; InternalIndications is copied as is.
        /// </summary>
        protected ApplicationDnp3(ApplicationDnp3 obj) : this()
        {
            Transport = (TransportDnp3)obj.Transport.Clone();
            ApplicationControl = (APControl)obj.ApplicationControl.Clone();
            ApplicationFunction = obj.ApplicationFunction;
            InternalIndications = obj.InternalIndications;
            applicationObjects = (DnpApplicationGroupCollection)obj.ApplicationObjects.Clone();
        }
        #endregion
        #region ICloneable Members
        public object Clone()
        {
            return new ApplicationDnp3(this);
        }
        #endregion
    }
}
