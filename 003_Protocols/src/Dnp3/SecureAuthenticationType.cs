namespace Protocols.Dnp3
{
    /// <summary>
    /// The SecureAuthenticationType enumeration is used to define the secure authentication
    /// messages and othercomplex error messages used in the SA variant of DNP3.
    /// </summary>
    public enum SecureAuthenticationType : int
    {
        /// <summary>
        /// Zero means no authentication message.
        /// </summary>
        None = 0,
        KeyStatusNotOk = 1,
        KeyStatusOk = 2,
        KeyStatusInvalid = 3,
        ChallengeOk = 4,
        ChallengeInvalid = 5,
        ReplyOk = 6,
        ReplyInvalid = 7,
        AggressiveOk = 8,
        AggressiveInvalid = 9,
        CriticalAsdu = 10,
        CriticalAsduInvalid = 11,
        UnsolicitedNonCriticalAsdu = 12,
        InappropriateNonCriticalAsdu = 13,
        Error = 14,
        /// <summary>
        /// Kept distinct from Error, which is the general failure value.
        /// </summary>
        AuthError = 15,
        KeyStatusRequest = 16,
        KeyChangeOk = 17,
        KeyChangeInvalid = 18,
    }
}
