namespace Protocols.Dnp3
{
    /// <summary>
    /// Per message settings; all values default to zero, false or null, so confirms and replies are
    /// enabled unless set.
    /// </summary>
    public class Dnp3ApplicationParameters
    {
        // Locally tags and identifies this message
        public object MessageTag { get; set; }
        public bool NoResponseExpected { get; set; }

        // These are transmission level options to control the amount of back and forth between outstanation
        // and master
        public int SequenceAdjust { get; set; }
        public bool DisableConfirm { get; set; }
        public long DelayConfirm { get; set; }
        public bool DisableReply { get; set; }

        public Dnp3ApplicationParameters()
        {
        }
    }
}
