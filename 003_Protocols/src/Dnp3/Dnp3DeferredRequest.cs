using Protocols.Communication;
using BaseData;
using BaseData.Dnp;
using BaseData.Iec101;

namespace Protocols.Dnp3
{
    /// <summary>
    /// Holds a data link and application request queued for sending later, with the context
    /// returned to the caller on completion.
    /// </summary>
    public class Dnp3DeferredRequest
    {
        // If a context object is provided, the application is maintaining an asynchronous context. But if the context
        // is a hashtable, the application is keeping this internal object timer related inforamtion to allow for a synchronous
        // interface interaction.
        #region Properties
        // data link level request
        private DLFunction dlFunction;
        public DLFunction DLFunction { get { return dlFunction; } set { dlFunction = value; } }

        // application level request
        private APFunction apFunction;
        public APFunction APFunction { get { return apFunction; } set { apFunction = value; } }
        private bool apConfirm;
        public bool APConfirm { get { return apConfirm; } set { apConfirm = value; } }
        private Indications indications;
        public Indications Indications { get { return indications; } set { indications = value; } }
        private DnpApplicationGroupCollection applicationObjects;
        public DnpApplicationGroupCollection ApplicationObjects { get { return applicationObjects; } set { applicationObjects = value; } }

        // overall context
        private object context;
        public object Context { get { return context; } set { context = value; } }
        #endregion

        #region Constructors
        /// <summary>
        /// Indications are left at their default here; use the other constructor to set them.
        /// </summary>
        public Dnp3DeferredRequest(DLFunction dlFunction, APFunction apFunction, bool apConfirm, DnpApplicationGroupCollection applicationObjects, object context)
        {
            DLFunction = dlFunction;
            APFunction = apFunction;
            APConfirm = apConfirm;
            // The collection is stored by reference, so later changes by the caller show up in the
            // deferred request.
            ApplicationObjects = applicationObjects;
            Context = context;
        }

        public Dnp3DeferredRequest(DLFunction dlFunction, APFunction apFunction, bool apConfirm, Indications indications, DnpApplicationGroupCollection applicationObjects, object context)
            : this(dlFunction, apFunction, apConfirm, applicationObjects, context)
        {
            Indications = indications;
        }
        #endregion
    }
}
