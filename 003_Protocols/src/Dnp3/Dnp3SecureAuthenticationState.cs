/*
 * Holds the secure authentication state of one DNP3 session: sequence numbers and counters,
 * pending key-change and key-status fragments, deferred requests and responses, challenge data
 * kept apart for solicited and unsolicited traffic, and a reply timer. ParseApplicationMessage
 * sorts an incoming application message by its function code and hands any authentication objects
 * to ParseApplicationGroups, which returns the SecureAuthenticationType the caller acts on. The
 * constructor calls Reset, which sets counters to zero and gives the reset properties fresh empty
 * containers. The overloads that take a bool pick the unsolicited or the solicited ChallengeData,
 * so a caller must pass the same flag when it stores a value and when it reads it back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BaseData;
using Dnp = BaseData.Dnp;

namespace Protocols.Dnp3
{
  public class Dnp3SecureAuthenticationState
  {
    #region Structures

    /// <summary>
    /// Groups the values kept for one outstanding challenge. Two instances exist, one for solicited
    /// and one for unsolicited traffic, so the two flows do not overwrite each other.
    /// </summary>
    internal class ChallengeData
    {
      /// <summary>
      /// Starts with empty collections and the enum's zero algorithm, so a getter returns an empty
      /// value rather than null until a setter replaces it.
      /// </summary>
      internal ChallengeData()
      {
        ChallengedFragment = new ProtocolDataCollection();
        ReceiveChallengeMessage = new ProtocolDataCollection();
        SentChallengeMessage = new ProtocolDataCollection();
        ChallengeHmacAlgorithm = 0;
      }

      public ProtocolDataCollection ChallengedFragment
      {
        get;
        set;
      }

      public ProtocolDataCollection ReceiveChallengeMessage
      {
        get;
        set;
      }

      public ProtocolDataCollection SentChallengeMessage
      {
        get;
        set;
      }

      public Dnp.MacAlgorithm ChallengeHmacAlgorithm
      {
        get;
        set;
      }
    }

    #endregion

    #region Member Variables

    /// <summary>
    /// Backing fields for the public properties of the same name. Reset replaces each of them with
    /// a new empty instance.
    /// </summary>
    private ProtocolDataCollection sessionKeyChange;          // Session key update fragment

    private ProtocolDataCollection sessionKeyStatus;          // Session key status fragment

    private ListCollection<Dnp3DeferredRequest> deferredRequests;    // Set of challenged request fragments

    private ListCollection<Dnp3DeferredRequest> deferredResponses;   // Set of Critical unsolicited response fragments

    /// <summary>
    /// Null until EnableReplyTimer runs, and null again after DisableReplyTimer.
    /// </summary>
    private System.Threading.Timer replyTimer;

    #endregion

    #region Constructors - Destructor

    /// <summary>
    /// Reset gives every container property a non-null empty value before any caller can use it.
    /// </summary>
    internal Dnp3SecureAuthenticationState()
    {
      Reset();
    }

    #endregion

    #region Properties

    /// <summary>
    /// Reset sets this and the other sequence and counter properties below to zero. No code in this
    /// class increments them; their owners do.
    /// </summary>
    public uint StatusChangeSequence
    {
      //----------------------------------------------------------
      // Sequence numbering for Status Change messages
      //----------------------------------------------------------
      get;
      set;
    }

    public uint KeyChangeSequence
    {
      //----------------------------------------------------------
      // Sequence numbering for session key update messages
      //----------------------------------------------------------
      get;
      set;
    }

    public uint KeyChangeCounter
    {
      //--------------------------------------------------------------
      // Session key changes since last status report
      //--------------------------------------------------------------
      get;
      set;
    }

    public uint ErrorCounter
    {
      //--------------------------------------------------------------
      // Failed authentication attempts since last status report
      //--------------------------------------------------------------
      get;
      set;
    }

    public uint SendChallengeSequence
    {
      //-------------------------------------------------------------
      // Sequence numbering for messages sent to the peer
      //-------------------------------------------------------------
      get;
      set;
    }

    public uint ReceiveChallengeSequence
    {
      //-------------------------------------------------------------
      // Sequence numbering for messages received from the peer
      //-------------------------------------------------------------
      get;
      set;
    }

    /// <summary>
    /// Reachable only through the bool-keyed methods with a false flag. Reset replaces it with a
    /// new empty instance.
    /// </summary>
    private ChallengeData SolicitedChallengeData
    {
      //-------------------------------------------------
      // Data attached to outstanding challenges
      //-------------------------------------------------
      get;
      set;
    }

    /// <summary>
    /// Reachable only through the bool-keyed methods with a true flag. Reset replaces it along with
    /// the solicited instance.
    /// </summary>
    private ChallengeData UnsolicitedChallengeData
    {
      //-------------------------------------------------
      // Data attached to outstanding challenges
      //-------------------------------------------------
      get;
      set;
    }

    public ProtocolDataCollection SessionKeyChange
    {
      //-------------------------------------------------
      // Session key change message waiting for response
      //-------------------------------------------------
      get
      {
        return sessionKeyChange;
      }
      set
      {
        sessionKeyChange = value;
      }
    }

    public ProtocolDataCollection SessionKeyStatus
    {
      //------------------------------------------------------
      // Session key status message waiting for response
      //------------------------------------------------------
      get
      {
        return sessionKeyStatus;
      }
      set
      {
        sessionKeyStatus = value;
      }
    }

    public ListCollection<Dnp3DeferredRequest> DeferredRequests
    {
      //--------------------------------------------------
      // List of deferred request messages
      //--------------------------------------------------
      get
      {
        return deferredRequests;
      }
      set
      {
        deferredRequests = value;
      }
    }

    public ListCollection<Dnp3DeferredRequest> DeferredResponses
    {
      //--------------------------------------------------
      // List of deferred response messages
      //--------------------------------------------------
      get
      {
        return deferredResponses;
      }
      set
      {
        deferredResponses = value;
      }
    }

    /// <summary>
    /// Reset sets this and the other challenge, key and name vectors below back to new empty
    /// ByteVectors.
    /// </summary>
    public ByteVector MasterChallengeData
    {
      //------------------------------------------------------------
      // Retrieve and initialize challenge data
      //------------------------------------------------------------
      get;
      set;
    }

    public ByteVector OutstationChallengeData
    {
      //------------------------------------------------------------
      // Retrieve and initialize challenge data
      //------------------------------------------------------------
      get;
      set;
    }

    public ByteVector EncryptedUpdateKey
    {
      //------------------------------------------------------------
      // Retrieve and initialize encrypted update key
      //------------------------------------------------------------
      get;
      set;
    }

    public ByteVector UserName
    {
      //------------------------------------------------------------
      // Retrieve and initialize user name
      //------------------------------------------------------------
      get;
      set;
    }

    /// <summary>
    /// Reset sets this to zero. ParseApplicationGroups treats user number zero in a challenge
    /// request as acceptable.
    /// </summary>
    public ushort UserNumber
    {
      //------------------------------------------------------------
      // Retrieve and initialize user number
      //------------------------------------------------------------
      get;
      set;
    }

    /// <summary>
    /// Reset does not touch this property, UpdateKey, AggressiveUser or
    /// AggressiveChallengeSequence. Their values stay the same across a reset.
    /// </summary>
    public Dnp.KeyChangeMethod KeyChangeMethod
    {
      //------------------------------------------------------------
      // Retrieve and initialize key change method
      //------------------------------------------------------------
      get;
      set;
    }

    public Dnp3UpdateKey UpdateKey
    {
      //-----------------------------------------------------------
      // Retrieve and initialize update key
      //-----------------------------------------------------------
      get;
      set;
    }

    public ushort AggressiveUser
    {
      //-----------------------------------------------------------
      // Retrieve and initialize aggressive user number
      //-----------------------------------------------------------
      get;
      set;
    }

    public uint AggressiveChallengeSequence
    {
      //-----------------------------------------------------------
      // Retrieve and initialize aggressive challenge sequence
      //-----------------------------------------------------------
      get;
      set;
    }

    /// <summary>
    /// Holds the timer created by EnableReplyTimer. DisableReplyTimer stops it and sets it back to
    /// null.
    /// </summary>
    public System.Threading.Timer ReplyTimer
    {
      get { return replyTimer; }
      set { replyTimer = value; }
    }

    #endregion

    #region Private Functions

    /// <summary>
    /// Looks for objects of the Authentication group and classifies the first point element whose
    /// variation is handled below; that return ends the search, so later objects are never
    /// examined. An element with an unhandled variation, such as 3 or 8, is skipped and the scan
    /// goes on. A null collection, or one with no handled authentication element, yields None.
    /// </summary>
    private SecureAuthenticationType ParseApplicationGroups(Dnp3KeyStates authenticationKeyState, DnpApplicationGroupCollection applicationObjects)
    {
      //--------------------------------------------------------------
      // Validate authentication data
      //--------------------------------------------------------------
      if (applicationObjects != null)
      {
        foreach (DnpAPObject applicationObject in applicationObjects)
        {
          if ((applicationObject.GroupType == Dnp.APObjectType.Authentication))
          {
            foreach (AsePointData element in applicationObject.PointDataVector)
            {
              DnpAuthentication data = element.PointAuthentication;

              switch (applicationObject.Variation)
              {
                // Key status is looked up by the user number carried in the object. For example,
                // user 3 with a local status of OK gives ChallengeOk, and any other status gives
                // ChallengeInvalid.
                case 1: // Challenge request object

                  // Accept null user number
                  if (data.UserNumber == 0)
                  {
                    return SecureAuthenticationType.ChallengeOk;
                  }

                  // Challenge with unknown user number will return an error
                  return ((authenticationKeyState[data.UserNumber].KeyStatus == Dnp.UpdateKeyStatus.OK) ? SecureAuthenticationType.ChallengeOk : SecureAuthenticationType.ChallengeInvalid);

                case 2:

                  // Challenge reply object
                  return data.AuthenticationValid ? SecureAuthenticationType.ReplyOk : SecureAuthenticationType.ReplyInvalid;

                case 4:

                  // Request User status data
                  return SecureAuthenticationType.KeyStatusRequest;

                case 5:

                  // Key status object
                  if (data.KeyStatus == Dnp.UpdateKeyStatus.OK)
                  {
                    // The peer reported OK. If the local key for that user is still NotInit, the
                    // result is KeyStatusOk whatever AuthenticationValid says. Otherwise the MAC
                    // check decides. For example, a local status of OK with AuthenticationValid
                    // false gives KeyStatusInvalid.
                    return (authenticationKeyState[data.UserNumber].KeyStatus == Dnp.UpdateKeyStatus.NotInit) ? SecureAuthenticationType.KeyStatusOk : (data.AuthenticationValid ? SecureAuthenticationType.KeyStatusOk : SecureAuthenticationType.KeyStatusInvalid);
                  }
                  else
                  {
                    // Any status the peer reports other than OK gives KeyStatusNotOk, without
                    // looking at the local key state or the MAC result.
                    return SecureAuthenticationType.KeyStatusNotOk;
                  }

                case 6:

                  // Key change object
                  return data.AuthenticationValid ? SecureAuthenticationType.KeyChangeOk : SecureAuthenticationType.KeyChangeInvalid;

                case 9:

                  // Aggressive mode object
                  return data.AuthenticationValid ? SecureAuthenticationType.AggressiveOk : SecureAuthenticationType.AggressiveInvalid;

                // Only a reason code equal to 1 maps to AuthError. Every other reason code maps to
                // the general Error result.
                case 7:

                  // Error object
                  return (data.Reason == 1) ? SecureAuthenticationType.AuthError : SecureAuthenticationType.Error;
              }
            }
          }
        }
      }
      return SecureAuthenticationType.None;
    }

    #endregion

    #region Public Functions

    /// <summary>
    /// AuthenticationRequest and AuthenticationResponse return the group result as it is, so they
    /// can yield None. The listed critical codes turn None into CriticalAsdu. Unsolicited turns
    /// None into UnsolicitedNonCriticalAsdu unless it appears in optionalFunctionCodes. Any other
    /// code is parsed only if it appears in optionalFunctionCodes; otherwise the result is None
    /// without the objects being read.
    /// </summary>
    internal SecureAuthenticationType ParseApplicationMessage(Dnp3KeyStates authenticationKeyState, Dnp.APFunction function, DnpApplicationGroupCollection applicationObjects, ListCollection<Dnp.APFunction> optionalFunctionCodes)
    {
      //----------------------------------------------------------------
      // Parse authentication data from the application message contents
      //----------------------------------------------------------------         
      switch (function)
      {
        case Dnp.APFunction.AuthenticationRequest:
        case Dnp.APFunction.AuthenticationResponse:

          // Authentication requests and success/fail responses
          return ParseApplicationGroups(authenticationKeyState, applicationObjects);

        case Dnp.APFunction.Write:
        case Dnp.APFunction.Select:
        case Dnp.APFunction.Operate:
        case Dnp.APFunction.Direct:
        case Dnp.APFunction.DirectNA:
        case Dnp.APFunction.ColdRestart:
        case Dnp.APFunction.WarmRestart:
        case Dnp.APFunction.InitApplication:
        case Dnp.APFunction.StartApplication:
        case Dnp.APFunction.StopApplication:
        case Dnp.APFunction.SaveConfiguration:
        case Dnp.APFunction.EnableUnsolicited:
        case Dnp.APFunction.DisableUnsolicited:
        case Dnp.APFunction.RecordTime:
        case Dnp.APFunction.FileOpen:
        case Dnp.APFunction.FileClose:
        case Dnp.APFunction.FileDelete:
        case Dnp.APFunction.FileInfo:
        case Dnp.APFunction.FileAuthenticate:
        case Dnp.APFunction.FileAbort:
          {
            // Mandatory critical function codes
            SecureAuthenticationType status = ParseApplicationGroups(authenticationKeyState, applicationObjects);
            // Example: an Operate request with no authentication object gives CriticalAsdu. An
            // Operate request that carries a challenge reply object with a valid MAC gives
            // ReplyOk.
            return (status == SecureAuthenticationType.None) ? SecureAuthenticationType.CriticalAsdu : status;
          }

        case Dnp.APFunction.Unsolicited:
          {
            // Unsolicited response
            SecureAuthenticationType status = ParseApplicationGroups(authenticationKeyState, applicationObjects);
            // A None result here means the unsolicited response carried no authentication object.
            status = (status == SecureAuthenticationType.None) ? SecureAuthenticationType.UnsolicitedNonCriticalAsdu : status;

            // Non critical asdu objects may be MACed at master discretion
            if ((status == SecureAuthenticationType.UnsolicitedNonCriticalAsdu) && (optionalFunctionCodes.Contains(function)))
            {
              return SecureAuthenticationType.CriticalAsdu;
            }
            return status;
          }

        default:

          // Optional MACable function codes
          if (optionalFunctionCodes.Contains(function))
          {
            SecureAuthenticationType status = ParseApplicationGroups(authenticationKeyState, applicationObjects);

            // Treat critical function codes differently
            return (status == SecureAuthenticationType.None) ? SecureAuthenticationType.CriticalAsdu : status;
          }
          // Function codes that are neither mandatory nor listed as optional need no
          // authentication, so their objects are not inspected.
          return SecureAuthenticationType.None;
      }
    }

    /// <summary>
    /// Starts a one-shot timer: the callback runs once, after timeout milliseconds, with context as
    /// its state argument. A period of -1 turns off repeats. The new timer is stored in ReplyTimer,
    /// replacing the reference it held.
    /// </summary>
    internal void EnableReplyTimer(System.Threading.TimerCallback callBack, long timeout, object context)
    {
      //------------------------------------------------------
      // The time allowed for a response to a critical message
      //------------------------------------------------------
      ReplyTimer = new System.Threading.Timer(callBack, context, timeout, -1);
    }

    internal void DisableReplyTimer()
    {
      //------------------------------------------------------
      // Stop the critical response timer
      //------------------------------------------------------
      if (ReplyTimer != null)
      {
        // Passing -1 for both due time and period stops any further callbacks. Clearing the
        // reference afterwards makes a second call do nothing.
        ReplyTimer.Change(-1, -1);
        ReplyTimer = null;
      }
    }

    /// <summary>
    /// Also run by the constructor. The counters go to zero, and each challenge, fragment and list
    /// is replaced by a new empty instance rather than cleared, so a collection a caller obtained
    /// earlier keeps its old contents.
    /// </summary>
    internal void Reset()
    {
      //-------------------------------------------------------
      // Reset all session variables
      //-------------------------------------------------------
      StatusChangeSequence = 0;
      KeyChangeSequence = 0;
      KeyChangeCounter = 0;
      ErrorCounter = 0;
      SendChallengeSequence = 0;
      ReceiveChallengeSequence = 0;
      SolicitedChallengeData = new ChallengeData();
      UnsolicitedChallengeData = new ChallengeData();
      SessionKeyChange = new ProtocolDataCollection();
      SessionKeyStatus = new ProtocolDataCollection();
      DeferredRequests = new ListCollection<Dnp3DeferredRequest>();
      DeferredResponses = new ListCollection<Dnp3DeferredRequest>();
      MasterChallengeData = new ByteVector();
      OutstationChallengeData = new ByteVector();
      EncryptedUpdateKey = new ByteVector();
      UserName = new ByteVector();
      UserNumber = 0;
    }

    /// <summary>
    /// The one-argument overloads below read a value and the two-argument overloads store it. True
    /// selects the unsolicited ChallengeData and false the solicited one.
    /// </summary>
    internal ProtocolDataCollection SentChallengeMessage(bool uns)
    {
      //--------------------------------------------------------
      // Retrieve current challenged message state fields
      //--------------------------------------------------------
      return uns ? UnsolicitedChallengeData.SentChallengeMessage : SolicitedChallengeData.SentChallengeMessage;
    }

    /// <summary>
    /// Returns the stored challenge value for the chosen direction. It is empty after Reset until
    /// the two-argument overload saves one.
    /// </summary>
    internal ProtocolDataCollection ReceiveChallengeMessage(bool uns)
    {
      //--------------------------------------------------------
      // Retrieve current challenge value fields
      //--------------------------------------------------------
      return uns ? UnsolicitedChallengeData.ReceiveChallengeMessage : SolicitedChallengeData.ReceiveChallengeMessage;
    }

    /// <summary>
    /// Returns the fragment saved by the two-argument overload for the same flag. It is empty after
    /// Reset.
    /// </summary>
    internal ProtocolDataCollection ChallengedFragment(bool uns)
    {
      //-----------------------------------------------------------
      // Retrieve challenged fragment needed for challenge reply
      //-----------------------------------------------------------
      return uns ? UnsolicitedChallengeData.ChallengedFragment : SolicitedChallengeData.ChallengedFragment;
    }

    /// <summary>
    /// Returns the zero enum value until the two-argument overload stores an algorithm for the same
    /// flag.
    /// </summary>
    public Dnp.MacAlgorithm ChallengeMacAlgorithm(bool uns)
    {
      //-----------------------------------------------------------
      // Mac Algorithm used for challenge reply
      //-----------------------------------------------------------
      return uns ? UnsolicitedChallengeData.ChallengeHmacAlgorithm : SolicitedChallengeData.ChallengeHmacAlgorithm;
    }

    /// <summary>
    /// Replaces the stored collection by reference, so later changes the caller makes to message
    /// are seen here.
    /// </summary>
    internal void SentChallengeMessage(bool uns, ProtocolDataCollection message)
    {
      //--------------------------------------------------------
      // Set and update current challenged message state
      //--------------------------------------------------------
      if (uns)
      {
        UnsolicitedChallengeData.SentChallengeMessage = message;
      }
      else
      {
        SolicitedChallengeData.SentChallengeMessage = message;
      }
    }

    /// <summary>
    /// The two directions are stored apart, so a solicited challenge and an unsolicited challenge
    /// can be outstanding at the same time.
    /// </summary>
    public void ReceiveChallengeMessage(bool uns, ProtocolDataCollection message)
    {
      //--------------------------------------------------------
      // Set and update current challenge value
      //--------------------------------------------------------
      if (uns)
      {
        UnsolicitedChallengeData.ReceiveChallengeMessage = message;
      }
      else
      {
        SolicitedChallengeData.ReceiveChallengeMessage = message;
      }
    }

    /// <summary>
    /// The stored fragment is what the one-argument overload returns when the challenge reply is
    /// built.
    /// </summary>
    public void ChallengedFragment(bool uns, ProtocolDataCollection fragment)
    {
      //--------------------------------------------------------
      // Save challenged fragment needed for challenge reply
      //--------------------------------------------------------
      if (uns)
      {
        UnsolicitedChallengeData.ChallengedFragment = fragment;
      }
      else
      {
        SolicitedChallengeData.ChallengedFragment = fragment;
      }
    }

    /// <summary>
    /// The algorithm stored here is returned by the one-argument overload for the same flag.
    /// </summary>
    public void ChallengeMacAlgorithm(bool uns, Dnp.MacAlgorithm macAlgorithm)
    {
      //------------------------------------------------------------------
      // Save challenge mac algorithm for challenge reply
      //------------------------------------------------------------------
      if (uns)
      {
        UnsolicitedChallengeData.ChallengeHmacAlgorithm = macAlgorithm;
      }
      else
      {
        SolicitedChallengeData.ChallengeHmacAlgorithm = macAlgorithm;
      }
    }

    /// <summary>
    /// Any station type other than the enum's default value returns SendChallengeSequence. The
    /// default value returns ReceiveChallengeSequence.
    /// </summary>
    public uint GmacSequence(Iec.StationType stationType)
    {
      //-----------------------------------------------------
      // Return last sent sequence
      //-----------------------------------------------------
      return (stationType != default(Iec.StationType)) ? SendChallengeSequence : ReceiveChallengeSequence;
    }

    #endregion
  }
}
