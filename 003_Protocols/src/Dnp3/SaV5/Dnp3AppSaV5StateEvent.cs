/*
 * Numbers the SaV5 state events. Values 0 to 19 match Dnp3AppSaV2StateEvent name for name, and
 * values 20 to 30 add user certificate, user status change, update key and transport dropped
 * events. A cast from SaV5 to SaV2 keeps its name only for values 0 to 19.
 */
namespace Protocols.Dnp3.SaV5
{
    public enum Dnp3AppSaV5StateEvent : int
    {
        None = 0,
        Null = 1,
        KeyStatusNotOk = 2,
        KeyStatusOk = 3,
        KeyStatusInvalid = 4,
        ChallengeOk = 5,
        ChallengeInvalid = 6,
        ReplyOk = 7,
        ReplyInvalid = 8,
        AggressiveOk = 9,
        AggressiveInvalid = 10,
        CriticalAsdu = 11,
        CriticalAsduInvalid = 12,
        UnsolicitedNonCriticalAsdu = 13,
        UnsolicitedCriticalAsdu = 14,
        Error = 15,
        AuthError = 16,
        KeyStatusRequest = 17,
        KeyChangeOk = 18,
        KeyChangeInvalid = 19,
        UserCertificateOk = 20,
        UserCertificateInvalid = 21,
        UserStatusChangeOk = 22,
        UserStatusChangeInvalid = 23,
        UpdateKeyChangeRequest = 24,
        UpdateKeyChangeResponse = 25,
        UpdateKeyChangeOk = 26,
        UpdateKeyChangeInvalid = 27,
        UpdateKeyAuthOk = 28,
        UpdateKeyAuthInvalid = 29,
        TransportDropped = 30,
    }
}
