using System;
using System.ComponentModel;

namespace BaseData.Dnp
{
    /// <summary>Application Layer DNP Object 120 Variations</summary>
    public enum APObj120Var
    {
        /// <summary>Any</summary>
        [Description("Any")]Any=0,
        /// <summary>Challenge</summary>
        [Description("Challenge")]Challenge=1,
        /// <summary>Reply</summary>
        [Description("Reply")]Reply=2,
        /// <summary>Aggressive Mode Request</summary>
        [Description("Aggressive Mode Request")]Aggressive=3,
        /// <summary>Session Key Status Request</summary>
        [Description("Session Key Status Request")]SessionRequest=4,
        /// <summary>Session Key Status</summary>
        [Description("Session Key Status")]SessionStatus=5,
        /// <summary>Change Session Key</summary>
        [Description("Session Key Change")]ChangeSessionKey=6,
        /// <summary>Error</summary>
        [Description("Error")]Error=7,
        /// <summary>User Certification</summary>
        [Description("User Certification")]UserCertification=8,
        /// <summary>Message Authentication Code</summary>
        [Description("Message Authentication Code")]Mac=9,
        /// <summary>User Status Change</summary>
        [Description("User Status Change")]UserStatusChange=10,
        /// <summary>Update Key Change Request</summary>
        [Description("Update Key Change Request")]UpdateKeyChangeRequest=11,
        /// <summary>Update Key Change Reply</summary>
        [Description("Update Key Change Reply")]UpdateKeyChangeReply=12,
        /// <summary>Update Key Change</summary>
        [Description("Update Key Change")]UpdateKeyChange=13,
        /// <summary>Update Key Change Signature</summary>
        [Description("Update Key Change Signature")]UpdateKeyChangeSignature=14,
        /// <summary>Update Key Change Confirmation</summary>
        [Description("Update Key Change Confirmation")]UpdateKeyChangeConfirmation=15
    }
}
