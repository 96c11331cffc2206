/*
 * Numbers the SaV2 state events from 0 to 19. Because Null takes the value 1, each later name is
 * one higher than the same name in SecureAuthenticationType, so the two enums cannot be cast into
 * each other.
 */
namespace Protocols.Dnp3.SaV2
{
    public enum Dnp3AppSaV2StateEvent : int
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
    }
}
