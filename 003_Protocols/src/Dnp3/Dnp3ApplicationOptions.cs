namespace Protocols.Dnp3
{
    #region Parse
    // Application options that effect parsing and building on incoming packets
    public class Dnp3ApplicationOptions
    {
        #region Parse properties
        /// <summary>
        /// Used to flag the build of objects as local or UTC. For parsing, objects are inspected to ensure
        /// the information is as expected, with errors logged for deviations.
        /// </summary>
        public bool BuildUtcDateTime { get; set; }

        /// <summary>
        /// Used to define cold start count.
        /// </summary>
        public bool NetworkConnection { get; set; }
        #endregion     
        #region Master properties
        /// <summary>
        /// Defaults to 2000 in the parameterless constructor; the full constructor takes it as
        /// given.
        /// </summary>
        public int ResponseTimeout { get; set; }

        /// <summary>
        /// Link-level control: sequence# for initial this datalink is active
        /// </summary>
        public uint InitialSequence { get; set; }

        /// <summary>
        /// Application-level: how many retries to make when there are no responses
        /// </summary>
        public int NumberRetries { get; set; }

        /// <summary>
        /// Transport-level ability to split large messages into frames
        /// </summary>
        public int FragmentSize { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Only timeout and fragment size get defaults; retries and initial sequence stay zero and
        /// the flags false.
        /// </summary>
        public Dnp3ApplicationOptions()
        {
            ResponseTimeout = 2000;
            // A 2048 fragment size means an application message larger than that is split across
            // fragments.
            FragmentSize = 2048;
        }

        // Options can be created on the start
        public Dnp3ApplicationOptions(bool networkConnection, bool buildUtcDateTime, int responseTimeout, 
            int fragmentSize, int maxRetries, uint initialSequence)
        {
            NetworkConnection = networkConnection;
            BuildUtcDateTime = buildUtcDateTime;
            ResponseTimeout = responseTimeout;
            FragmentSize = fragmentSize;
            NumberRetries = maxRetries;
            InitialSequence = initialSequence;
        }
        #endregion
    }
    #endregion
}
