/*
 * ApplicationIec holds one IEC application-layer unit: a data link, a TypeIdentification, Vsq,
 * Cot, CotOrigin, Coa and a collection of application objects. Its constructors chain, so each
 * starts from a new DataLinkIec and an empty collection before applying its own arguments. Clone
 * goes through the copy constructor. IecApplicationState pairs an APState with a current and a
 * deferred AsynchState.
 */
using BaseData;
using BaseData.Iec101;
using Protocols.Communication;
using System;

namespace Protocols.Iec
{
    public class ApplicationIec : ICloneable
    {
        public DataLink DataLink { get; set; }
        public TypeIdentification TypeIdentifier { get; set; }
        public Vsq Vsq { get; set; }
        public Cot Cot { get; set; }
        public UInt32 CotOrigin { get; set; }
        public UInt32 Coa { get; set; }

        IecAPObjectCollection applicationObjects;
        /// <summary>
        /// The collection has no setter. Callers change its contents, never the instance.
        /// </summary>
        public IecAPObjectCollection ApplicationObjects { get { return applicationObjects; } }

        public ApplicationIec()
        {
            DataLink = new DataLinkIec();
            applicationObjects = new IecAPObjectCollection();
        }

        public ApplicationIec(DataLink dataLinkIec) : this()
        {
            // This replaces the DataLinkIec created by the parameterless constructor. Passing null
            // leaves DataLink null.
            DataLink = dataLinkIec;
        }

        public ApplicationIec(DataLink dataLinkIec, IecAPObjectCollection applicationObjects) : this(dataLinkIec)
        {
            // The given objects are added to the unit's own empty collection, so later changes to
            // the caller's collection object do not reach this one.
            this.applicationObjects.AddRange(applicationObjects);
        }

        public ApplicationIec(DataLink dataLinkIec, TypeIdentification typeIdentifier, Vsq vsq, Cot cot, 
            UInt32 cotOrigin, UInt32 coa, IecAPObjectCollection applicationObjects) :
            this(dataLinkIec, applicationObjects)
        {
            TypeIdentifier = typeIdentifier;
            Vsq = vsq;
            Cot = cot;
            CotOrigin = cotOrigin;
            Coa = coa;
        }

        /// <summary>
        /// Copy constructor: it deep-clones the data link and objects and copies the type,
        /// qualifier, cause, origin and common address.
        /// </summary>
        protected ApplicationIec(ApplicationIec obj) : this()
        {
            // A null data link in the source stays null in the copy instead of keeping the default
            // DataLinkIec.
            DataLink = obj.DataLink == null ? null : (DataLink)obj.DataLink.Clone();
            applicationObjects = (IecAPObjectCollection)obj.ApplicationObjects.Clone();
            TypeIdentifier = obj.TypeIdentifier;
            Vsq = obj.Vsq;
            Cot = obj.Cot;
            CotOrigin = obj.CotOrigin;
            Coa = obj.Coa;
        }

        public object Clone()
        {
            return new ApplicationIec(this);
        }
    }

    /// <summary>
    /// Holds the application state together with two AsynchState values, one current and one
    /// deferred. All three start unset when the parameterless constructor is used.
    /// </summary>
    class IecApplicationState
    {
        public APState ApplicationState { get; set; }
        internal AsynchState AsynchState { get; set; }
        internal AsynchState DeferredAsynchState { get; set; }

        internal IecApplicationState()
        {

        }

        internal IecApplicationState(APState applicationState) : this()
        {
            ApplicationState = applicationState;
        }
    }
}
