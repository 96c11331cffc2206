/*
 * Decodes the object data of DNP3 application-layer objects into point values, and checks Secure
 * Authentication objects (group 120) against keys and state kept on the instance.
 * ParseApplicationObject moves bytes one at a time from the application data into objectData.
 * After each byte it calls the method for apObject.GroupType, which returns false while the point
 * is incomplete. Once the point is complete, that method appends an AsePointData to
 * apObject.PointDataVector and returns true. The caller then advances its point index and point
 * id, clears the buffer, and asks NextState whether a plain object, an index prefix, or nothing
 * follows. CommonTime and the authentication state, options and key stores persist between calls,
 * so objects that write them (group 51 common time, challenges and key-change objects) must be
 * parsed before the objects that read them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using BaseData;
using BaseData.Messages;
using Protocols.Iec;
using Security.Cryptography;
using RSACng = Security.Cryptography.RSACng;
using Dnp = BaseData.Dnp;

namespace Protocols.Dnp3
{
    /// <summary>
    /// Holds the per-association context that lets one object's result feed a later one, so a
    /// single instance is meant to see the objects of an association in message order. A fresh
    /// instance starts with CommonTime at DateTime's default and with newly created authentication
    /// objects.
    /// </summary>
    public class Dnp3GroupParser
    {
        /// <summary>
        /// Only ever compared with Secondary. It picks which stored challenge and MAC algorithm a
        /// reply is checked against, and whether group 120 variation 8 certificates are verified.
        /// The parameterless constructor leaves it at the enum's default value.
        /// </summary>
        private StationType StationType { get; set; }
        
        /// <summary>
        /// Scratch state passed between authentication objects. Variation 3 stores the
        /// aggressive-mode user and sequence for variation 9. Variations 5 and 6 hand key status
        /// and key change snapshots to each other. Variations 11 to 13 fill in the name,
        /// challenges, encrypted key and pending update key that variations 13 to 15 check.
        /// </summary>
        public Dnp3SecureAuthenticationState AuthenticationState { get; set; }
        /// <summary>
        /// Supplies four things: the key wrap algorithm, whose KeySize sizes session and update
        /// keys; the local HMAC algorithm used on a Secondary station; the user number for
        /// symmetric user-status MACs; and the key storage provider used to open CA, outstation and
        /// user keys.
        /// </summary>
        public DnpSecureAuthenticationOptions AuthenticationOptions { get; set; }
        /// <summary>
        /// Source of session keys for MAC checks and of update keys for unwrapping. Variations 2,
        /// 5, 6, 9 and 10 test it for null before using it. Variations 14 and 15 store a verified
        /// update key into it.
        /// </summary>
        public Dnp3KeyStates AuthenticationSymmetricKeyState { get; set; }
        /// <summary>
        /// Passed to the key-opening helpers that find the CA, outstation and user keys used by
        /// group 120 variations 8, 10, 13 and 14.
        /// </summary>
        public Dnp3AsymmetricKeys AuthenticationAsymmetricKeys { get; set; }

        /// <summary>
        /// Base time written by group 51. Groups 2 and 4 variation 3 add their 16-bit millisecond
        /// offsets to it. Until a group 51 object has been parsed it equals DateTime.MinValue, so
        /// relative-time events parsed before one get timestamps in year 1.
        /// </summary>
        private DateTime CommonTime { get; set; } = new DateTime();

        /// <summary>
        /// Creates fresh authentication objects, so AuthenticationSymmetricKeyState is non-null and
        /// the MAC checks guarded on it are attempted; StationType stays at its default.
        /// </summary>
        public Dnp3GroupParser()
        {
            AuthenticationState = new Dnp3SecureAuthenticationState();
            AuthenticationOptions = new DnpSecureAuthenticationOptions();
            AuthenticationSymmetricKeyState = new Dnp3KeyStates();
            AuthenticationAsymmetricKeys = new Dnp3AsymmetricKeys();
        }

        /// <summary>
        /// Chains to the parameterless constructor first, then overwrites every property with the
        /// arguments. A null argument therefore replaces the fresh default with null, and a null
        /// key state switches off the guarded MAC checks.
        /// </summary>
        public Dnp3GroupParser(
            StationType stationType,
            Dnp3SecureAuthenticationState authenticationState,
            DnpSecureAuthenticationOptions authenticationOptions,
            Dnp3KeyStates authenticationKeyState,
            Dnp3AsymmetricKeys authenticationAsymmetricKeys) : this()
        {
            StationType = stationType;
            AuthenticationState = authenticationState;
            AuthenticationOptions = authenticationOptions;
            AuthenticationSymmetricKeyState = authenticationKeyState;
            AuthenticationAsymmetricKeys = authenticationAsymmetricKeys;
        }

        /// <summary>
        /// Resumable loop over applicationData starting at position. objectIdx counts the points of
        /// apObject's range already finished, and objectId.PointId names the next point. Returns
        /// Done when the range is exhausted, Index when the next point needs its index prefix read
        /// first, and Object when applicationData runs out. objectSize is used only by
        /// variable-length groups, and the message-context arguments only by group 120.
        /// </summary>
        public ParseState ParseApplicationObject(
            ProtocolDataCollection objectData,
            DnpAPObject apObject,
            AseObjectId objectId,
            uint objectSize,
            ref uint objectIdx,
            ProtocolDataCollection applicationData,
            ref int position,
            string rtuName, ushort rtuId, bool network,
            Dnp.AuthenticationVersion version,
            MessageDirection direction,
            Dnp.APControl apControl,
            Dnp.APFunction apFunction,
            ushort sourceAddress)
        {
            // Each pass consumes exactly one byte, so a 5-byte point takes five passes. On every
            // pass the group method re-reads the accumulated bytes from offset 0.
            while (position < applicationData.Count)
            {
                // Guards both re-entry after the range is finished and the zero-point case. With
                // an unrecognized range code NumberPoints is 0, and the call returns Done before
                // taking any byte.
                if (objectIdx >= NumberPoints(apObject))
                {
                    // No more objects in range
                    return Dnp3GroupParser.NextState(apObject, objectIdx);
                }

                // The byte is taken before dispatch, so position already points past it when the
                // group method decides whether the point is complete.
                objectData.Add(applicationData[position++]);

                // Groups without a case keep addPoint true, so each of their bytes counts as one
                // point and is cleared. A variation with no case inside a group method likewise
                // returns true after the first byte.
                bool addPoint = true;
                switch (apObject.GroupType)
                {
                    case Dnp.APObjectType.DeviceAttribute: // Group 0 Device Attributes
                        // Device attributes carry their own type and length bytes, so the point
                        // length is learned from the buffer itself rather than from the variation.
                        addPoint = ParseApplicationGroup0(objectData, apObject, objectId);
                        break;
                    case Dnp.APObjectType.Binary: // Group 1 Binary Input w/Stat
                        // Packed groups take objectIdx by ref because one byte can complete
                        // several points of the range.
                        addPoint = ParseApplicationGroup1(objectData, apObject, objectId, ref objectIdx);
                        break;
                    case Dnp.APObjectType.BinaryException: // Group 2 Binary Input Change w/o Time
                        addPoint = ParseApplicationGroup2(objectData, apObject, objectId);
                        break;
                    case Dnp.APObjectType.Binary2: // Group 3 Binary Input Change w/Time
                        addPoint = ParseApplicationGroup3(objectData, apObject, objectId, ref objectIdx);
                        break;
                    case Dnp.APObjectType.BinaryException2: // Group 4 Binary Input Change w/Relative Time
                        addPoint = ParseApplicationGroup4(objectData, apObject, objectId);
                        break;
                    case Dnp.APObjectType.BinaryOutputStatus: // Group 10 Binary Output
                        addPoint = ParseApplicationGroup10(objectData, apObject, objectId, ref objectIdx);
                        break;
                    case Dnp.APObjectType.BinaryOutputEvent: // Group 11 Binary Output Change evt w/o Time
                        addPoint = ParseApplicationGroup11(objectData, apObject, objectId);
                        break;
                    case Dnp.APObjectType.ControlBlock: // Group 12 Binary Output Command
                        addPoint = ParseApplicationGroup12(objectData, apObject, objectId, ref objectIdx);
                        break;
                    case Dnp.APObjectType.BinaryOutputCommandEvent: // Group 13 Binary Output Command Event
                        addPoint = ParseApplicationGroup13(objectData, apObject, objectId);
                        break;
                    case Dnp.APObjectType.BinaryCounter: // Group 20 Counter Static
                        addPoint = ParseApplicationGroup20(objectData, apObject, objectId);
                        break;
                    case Dnp.APObjectType.FrozenCounter: // Group 21 Frozen Counter Static
                        addPoint = ParseApplicationGroup21(objectData, apObject, objectId);
                        break;
                    case Dnp.APObjectType.BinaryCounterException: // Group 22 Counter Event
                        addPoint = ParseApplicationGroup22(objectData, apObject, objectId);
                        break;
                    case Dnp.APObjectType.FrozenCounterException: // Group 23 Frozen Counter Event
                        addPoint = ParseApplicationGroup23(objectData, apObject, objectId);
                        break;
                    case Dnp.APObjectType.Analog: // Group 30 Analog Input Static
                        addPoint = ParseApplicationGroup30(objectData, apObject, objectId);
                        break;
                    case Dnp.APObjectType.FrozenAnalog: // Group 31 Frozen Analog Input Static
                        addPoint = ParseApplicationGroup31(objectData, apObject, objectId);
                        break;
                    case Dnp.APObjectType.AnalogException: // Group 32 Analog Input Event
                        addPoint = ParseApplicationGroup32(objectData, apObject, objectId);
                        break;
                    case Dnp.APObjectType.FrozenAnalogException: // Group 33 Analog Input Event
                        // Frozen analog input events are decoded with the group 32 layouts.
                        addPoint = ParseApplicationGroup32(objectData, apObject, objectId);
                        break;
                    case Dnp.APObjectType.AnalogDeadBand: // Group 34 Analog Input Dead Band
                        addPoint = ParseApplicationGroup34(objectData, apObject, objectId);
                        break;
                    case Dnp.APObjectType.AnalogOutputStatus: // Group 40 Analog Output Status
                        addPoint = ParseApplicationGroup40(objectData, apObject, objectId);
                        break;
                    case Dnp.APObjectType.AnalogBlock: // Group 41 Analog Output Command
                        addPoint = ParseApplicationGroup41(objectData, apObject, objectId);
                        break;
                    case Dnp.APObjectType.AnalogOutputEvent: // Group 42 Analog Output Event
                        addPoint = ParseApplicationGroup42(objectData, apObject, objectId);
                        break;
                    case Dnp.APObjectType.AnalogOutputCommandEvent: // Group 43 Analog Output Command Event
                        // Analog output command events are decoded with the group 42 layouts.
                        addPoint = ParseApplicationGroup42(objectData, apObject, objectId);
                        break;

                    case Dnp.APObjectType.TimeDate: // Group 50 Time and Date
                        addPoint = ParseApplicationGroup50(objectData, apObject, objectId);
                        break;
                    case Dnp.APObjectType.TimeDateCto: // Group 51 Time and Date CTO
                        addPoint = ParseApplicationGroup51(objectData, apObject, objectId);
                        break;
                    case Dnp.APObjectType.TimeDelay: // Group 52 Time Delay
                        addPoint = ParseApplicationGroup52(objectData, apObject, objectId);
                        break;
                    case Dnp.APObjectType.FileIdentifier: // Group 70 File Control
                        // File control objects take objectSize because their length comes from the
                        // object header, not from the variation.
                        addPoint = ParseApplicationGroup70(objectData, apObject, objectId, objectSize);
                        break;
                    case Dnp.APObjectType.Indication: // Group 80 Internal Indications
                        addPoint = ParseApplicationGroup80(objectData, apObject, objectId, ref objectIdx);
                        break;
                    case Dnp.APObjectType.Storage: // Group 81 Device Profile
                        addPoint = ParseApplicationGroup81(objectData, apObject, objectId);
                        break;
                    case Dnp.APObjectType.DevProfile: // Group 82 Event Clear Data
                        addPoint = ParseApplicationGroup82(objectData, apObject, objectId);
                        break;
                    case Dnp.APObjectType.Registration: // Group 83 Event Table Position
                        addPoint = ParseApplicationGroup83(objectData, apObject, objectId);
                        break;
                    case Dnp.APObjectType.DataSetPrototype: // Group 85 Data Set Host Commands
                        addPoint = ParseApplicationGroup85(objectData, apObject, objectId, objectSize);
                        break;
                    case Dnp.APObjectType.DataSetDescriptor: // Group 86 Data Set Host Responses
                        addPoint = ParseApplicationGroup86(objectData, apObject, objectId, objectSize);
                        break;
                    case Dnp.APObjectType.DataSet: // Group 87 Data Set Source Commands
                        addPoint = ParseApplicationGroup87(objectData, apObject, objectId, objectSize);
                        break;
                    case Dnp.APObjectType.DataSetEvent: // Group 88 Data Set Prototypes
                        addPoint = ParseApplicationGroup88(objectData, apObject, objectId, objectSize);
                        break;
                    case Dnp.APObjectType.AppObject: // Group 90 Data Set Descriptors
                        addPoint = ParseApplicationGroup90(objectData, apObject, objectId, objectSize);
                        break;

                    case Dnp.APObjectType.Float: // Group 100 Floating Point Event
                        addPoint = ParseApplicationGroup100(objectData, apObject, objectId);
                        break;
                    case Dnp.APObjectType.Bcd: // Group 101 Bcd Data Reporting
                        addPoint = ParseApplicationGroup101(objectData, apObject, objectId);
                        break;
                    case Dnp.APObjectType.UnsignedInteger: // Group 102 String Only
                        addPoint = ParseApplicationGroup102(objectData, apObject, objectId);
                        break;
                    case Dnp.APObjectType.OctetString: // Group 110 Octet String
                    case Dnp.APObjectType.OctetStringException: // Group 111 Octet String Event
                    case Dnp.APObjectType.VirtualTerminal: // Group 112 Virtual Terminal Event
                    case Dnp.APObjectType.VirtualTerminalException: // Group 113 Virtual Terminal Output
                        // Groups 110 to 113 share one decoder in which the variation number is the
                        // byte length of each string.
                        addPoint = ParseApplicationGroup110(objectData, apObject, objectId);
                        break;
                    case Dnp.APObjectType.Authentication: // Group 120 Authentication
                        // Authentication objects receive the whole applicationData and the message
                        // context. Their MACs cover more than the object's own bytes, and the key
                        // and data choices depend on direction, function code, the unsolicited
                        // flag and the link settings.
                        addPoint = ParseApplicationGroup120(objectData, apObject, objectId, objectSize, applicationData, rtuName, rtuId, network, version, direction, apControl, apFunction);
                        break;
                    case Dnp.APObjectType.SecurityStatistics: // Group 121 Security Statistic
                        addPoint = ParseApplicationGroup121(objectData, apObject, objectId);
                        break;
                    case Dnp.APObjectType.SecurityStatisticsException: // Group 122 Security Statistic Event
                        addPoint = ParseApplicationGroup122(objectData, apObject, objectId);
                        break;

                    default:
                        break;
                }
                if (addPoint)
                {
                    // Completes the step for this point. Packed groups have already added
                    // numPoints - 1 to objectIdx, so the total step equals the number of points
                    // the byte covered.
                    objectIdx++;
                    objectId.PointId++;
                    // Clearing lets the next point start again at offset 0 of objectData, which
                    // every group method assumes.
                    objectData.Clear();
                    ParseState state = Dnp3GroupParser.NextState(apObject, objectIdx);
                    // On Object the loop goes on to read the next point from the following bytes.
                    // Index and Done hand control back so the caller can read an index prefix or
                    // finish the object.
                    if (state != ParseState.Object)
                    {
                        return state;
                    }
                }
            }
            // Reached only when applicationData has no more bytes. Any partial point stays in
            // objectData, and objectIdx and objectId are left where the last completed point put
            // them.
            return ParseState.Object;
        }

        /// <summary>
        /// Decides what follows a finished point. It returns Done once objectIdx reaches
        /// NumberPoints, otherwise Object when the qualifier has no prefix (prefix code 0) and
        /// Index when each point is preceded by one. Example: prefix 0, range 0..3, objectIdx 2
        /// gives Object; objectIdx 4 gives Done.
        /// </summary>
        public static ParseState NextState(DnpAPObject apObject, uint objectIdx)
        {
            ParseState newState = apObject.Qualifier.PrefixCode == 0 ? ParseState.Object : ParseState.Index;
            
            if (objectIdx >= Dnp3GroupParser.NumberPoints(apObject))
            {
                newState = ParseState.Done;
            }
            return newState;
        }

        /// <summary>
        /// Overrides the parse state for the time-delay and file function codes listed. For groups
        /// other than file identifier and authentication it returns Done when the prefix code is
        /// Index0 and Index otherwise, whatever pState was. All other functions, and those two
        /// groups, keep pState unchanged.
        /// </summary>
        public static ParseState FunctionState(DnpAPObject apObject, ParseState pState, Dnp.APFunction function)
        {
            switch (function)
            {
                case Dnp.APFunction.TimeDelay:
                case Dnp.APFunction.FileInfo:
                case Dnp.APFunction.FileAuthenticate:
                case Dnp.APFunction.FileClose:
                case Dnp.APFunction.FileOpen:
                case Dnp.APFunction.FileDelete:
                    switch (apObject.GroupType)
                    {
                        case Dnp.APObjectType.FileIdentifier:
                        case Dnp.APObjectType.Authentication:
                            return pState;
                        default:
                            switch (apObject.Qualifier.PrefixCode)
                            {
                                case Dnp.ObjectPrefixCode.Index0:
                                    return ParseState.Done;
                                default:
                                    return ParseState.Index;
                            }
                    }
                default:
                    return pState;
            }
        }

        /// <summary>
        /// Point count of an object's range. Start-stop and address codes count inclusively, so
        /// Range1 3 and Range2 10 give 8 points. The count codes and the variable form take the
        /// count directly from Range1. Unknown codes give 0, which makes the object Done at once.
        /// </summary>
        private static uint NumberPoints(DnpAPObject apObject)
        {
            switch (apObject.Qualifier.RangeCode)
            {
                case Dnp.RangeSpecifierCode.Range8:
                case Dnp.RangeSpecifierCode.Range16:
                case Dnp.RangeSpecifierCode.Range32:
                case Dnp.RangeSpecifierCode.Address8:
                case Dnp.RangeSpecifierCode.Address16:
                case Dnp.RangeSpecifierCode.Address32:
                    return apObject.Range2 - apObject.Range1 + 1;
                case Dnp.RangeSpecifierCode.Single8:
                case Dnp.RangeSpecifierCode.Single16:
                case Dnp.RangeSpecifierCode.Single32:
                    return apObject.Range1;
                case Dnp.RangeSpecifierCode.Variable:
                    return apObject.Range1;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Device attribute layout: a data type byte, a length byte, then that many value bytes.
        /// The first check waits for the two header bytes so they can be read. After the two reads
        /// pos is 2, which is where every value read below starts.
        /// </summary>
        private bool ParseApplicationGroup0(ProtocolDataCollection objectData, DnpAPObject apObject, AseObjectId objectId)
        {
            int pos = 0;
            if (!objectData.DataAvailable(2))
            {
                return false;
            }

            Dnp.DataType dataType = (Dnp.DataType)objectData.ParseUInt8Data(ref pos);
            byte objectLength = objectData.ParseUInt8Data(ref pos);
            // The second check waits for header plus value. Example: a visible string of length 5
            // completes when 7 bytes are buffered.
            if (!objectData.DataAvailable(2 + objectLength))
            {
                return false;
            }

            // Time attributes and unlisted types add no point but still return true, so the
            // attribute index advances without a stored value.
            switch (dataType)
            {

                case Dnp.DataType.UnicodeString:
                case Dnp.DataType.VisibleString:
                    string strPoint = objectData.ParseStringData(ref pos, objectLength);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.Unknown, strPoint));
                    break;
                case Dnp.DataType.SignedInteger:
                    // ParseData reads objectLength bytes into a 64-bit value, and the width
                    // recorded is objectLength * 8 bits, e.g. a 2-byte integer is 16 bits wide.
                    long tcPoint = (long)objectData.ParseData(ref pos, objectLength);
                    AseTypeData tcData = new AseTypeData(tcPoint, objectLength * 8);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.Unknown, tcData));
                    break;
                case Dnp.DataType.UnsignedInteger:
                    ulong uiPoint = objectData.ParseData(ref pos, objectLength);
                    AseTypeData uiData = new AseTypeData(uiPoint, objectLength * 8);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.Unknown, uiData));
                    break;
                case Dnp.DataType.FloatingPoint:
                    // Only 4- and 8-byte floats add a point; a float of any other length is
                    // consumed with nothing stored.
                    if(objectLength == 4)
                    {
                        float fsPoint = objectData.ParseFloatingPoint32Data(ref pos);
                        apObject.PointDataVector.Add(new AsePointData(objectId, PointType.Unknown, fsPoint));
                    }
                    if(objectLength == 8)
                    {
                        double fdPoint = objectData.ParseFloatingPoint64Data(ref pos);
                        apObject.PointDataVector.Add(new AsePointData(objectId, PointType.Unknown, fdPoint));
                    }
                    break;
                case Dnp.DataType.BitString:
                    ulong bsPoint = objectData.ParseData(ref pos, objectLength);
                    // The bit string is narrowed to 32 bits for DigitalData, while the recorded
                    // width keeps the full objectLength * 8.
                    AseTypeData bsData = new AseTypeData(new DigitalData((uint)bsPoint), objectLength * 8);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.Unknown, bsData));
                    break;
                case Dnp.DataType.OctetString:
                case Dnp.DataType.U8BS8List:
                case Dnp.DataType.U8BS8ExtList:
                    ByteVector bytePoint = objectData.ParseByteVectorData(ref pos);
                    AseTypeData bpData = new AseTypeData(bytePoint);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.Unknown, bpData));
                    break;
                case Dnp.DataType.Time:
                default:
                    break;
            }
            return true;
        }

        /// <summary>
        /// Binary inputs. Variation 1 packs up to eight states per byte, one bit per point, lowest
        /// bit first. Variation 2 is one flag byte per point whose bit 7 is the state. Neither
        /// checks DataAvailable because the caller always has added one byte before calling.
        /// </summary>
        private bool ParseApplicationGroup1(ProtocolDataCollection objectData, DnpAPObject apObject, AseObjectId objectId, ref uint objectIdx)
        {
            int pos = 0;
            // Points left in the range, capped at eight per byte. The caller dispatches only while
            // objectIdx < NumberPoints, so the difference is at least 1 and numPoints - 1 cannot
            // wrap. Example: range 0..9 with objectIdx 8 gives Min(8, 2) = 2, so bits 0 and 1
            // become points 8 and 9 and the upper bits are ignored.
            uint numPoints = Math.Min(8, NumberPoints(apObject) - objectIdx);
            // With an index prefix each byte belongs to a single indexed point, so only bit 0 is
            // used and objectIdx gains nothing extra.
            if (apObject.Qualifier.PrefixCode != 0)
            {
                numPoints = 1;
            }
            
            switch (apObject.Variation)
            {
                case 1:
                    uint digitalInputs = objectData.ParseUInt8Data(ref pos);
                    for (int i = 0; i < numPoints; i++)
                    {
                        // Each point records one bit of width 1; the shift then brings the next
                        // point's bit down to position 0.
                        apObject.PointDataVector.Add(new AsePointData(objectId, PointType.DigitalInput, new AseTypeData(new DigitalData(digitalInputs & 1), 1)));
                        digitalInputs >>= 1;
                        objectId.PointId++;
                    }
                    // The caller steps past the last point, as it does past objectIdx.
                    objectId.PointId--;
                    objectIdx += numPoints - 1;
                    break;
                case 2:
                    digitalInputs = objectData.ParseUInt8Data(ref pos);
                    // Example: a byte 0x81 stores state 1 and keeps the whole 0x81 as the point's
                    // flags.
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.DigitalInput, new AseTypeData(new DigitalData((digitalInputs >> 7) & 1), 1, digitalInputs)));
                    break;
            }
            return true;
        }

        /// <summary>
        /// Binary input events. Variation 1 is a lone flag byte, variation 2 adds a six-byte
        /// absolute time (7 bytes in all), and variation 3 adds a 16-bit offset (3 bytes) relative
        /// to CommonTime. The state is bit 7 of the flag byte in each.
        /// </summary>
        private bool ParseApplicationGroup2(ProtocolDataCollection objectData, DnpAPObject apObject, AseObjectId objectId)
        {
            int pos = 0;
            uint digitalInput;
            switch (apObject.Variation)
            {
                case 1:
                    digitalInput = objectData.ParseUInt8Data(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.DigitalInput, new AseTypeData(new DigitalData((digitalInput >> 7) & 1), 1, digitalInput)));
                    break;
                case 2:
                    if (!objectData.DataAvailable(7))
                    {
                        return false;
                    }
                    digitalInput = objectData.ParseUInt8Data(ref pos);
                    DateTime timeStamp = objectData.ParseDateTimeData(ref pos);
                    AseTypeData aseData = new AseTypeData(new DigitalData((digitalInput >> 7) & 1), 1, digitalInput);
                    aseData.Timestamp = new VelroNex(timeStamp);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.DigitalInput, aseData));
                    break;
                case 3:
                    if (!objectData.DataAvailable(3))
                    {
                        return false;
                    }
                    digitalInput = objectData.ParseUInt8Data(ref pos);
                    // The offset is milliseconds after the last group 51 time: CommonTime
                    // 10:00:00.000 with an offset of 250 gives 10:00:00.250. A 16-bit offset
                    // reaches at most 65535 ms.
                    TimeSpan relTime = new TimeSpan(0,0,0,0, objectData.ParseUInt16Data(ref pos));
                    timeStamp = CommonTime + relTime;
                    aseData = new AseTypeData(new DigitalData((digitalInput >> 7) & 1), 1, digitalInput);
                    aseData.Timestamp = new VelroNex(timeStamp);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.DigitalInput, aseData));
                    break;
            }
            return true;
        }

        /// <summary>
        /// Double-bit binary inputs. Variation 1 packs four 2-bit states per byte, lowest pair
        /// first, and variation 2 is one flag byte per point with the state in bits 6 and 7.
        /// </summary>
        private bool ParseApplicationGroup3(ProtocolDataCollection objectData, DnpAPObject apObject, AseObjectId objectId, ref uint objectIdx)
        {
            // Capped at four because each point uses two bits. Example: a byte 0xE4 gives states
            // 0, 1, 2 and 3 to four successive points.
            uint numPoints = Math.Min(4, NumberPoints(apObject) - objectIdx);
            if (apObject.Qualifier.PrefixCode != 0)
            {
                numPoints = 1;
            }
            
            int pos = 0;
            uint doubleInputs;
            switch (apObject.Variation)
            {
                case 1:
                    doubleInputs = objectData.ParseUInt8Data(ref pos);
                    for (int i = 0; i < numPoints; i++)
                    {
                        apObject.PointDataVector.Add(new AsePointData(objectId, PointType.DigitalInput2, new AseTypeData(new DigitalData(doubleInputs & 3), 2)));
                        doubleInputs >>= 2;
                        objectId.PointId++;
                    }
                    // Steps back the final increment, as in group 1, because the caller adds one
                    // to PointId and objectIdx after a completed point.
                    objectId.PointId--;
                    objectIdx += numPoints - 1;
                    break;
                case 2:
                    doubleInputs = objectData.ParseUInt8Data(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.DigitalInput2, new AseTypeData(new DigitalData((doubleInputs >> 6) &  3), 2, doubleInputs)));
                    break;
            }
            return true;
        }

        /// <summary>
        /// Double-bit input events with the same three time forms as group 2: no time, a six-byte
        /// absolute time, or a 16-bit millisecond offset from CommonTime. The state always comes
        /// from bits 6 and 7 of the flag byte.
        /// </summary>
        private bool ParseApplicationGroup4(ProtocolDataCollection objectData, DnpAPObject apObject, AseObjectId objectId)
        {
            int pos = 0;
            uint doubleInput;
            switch (apObject.Variation)
            {
                case 1:
                    doubleInput = objectData.ParseUInt8Data(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.DigitalInput2, new AseTypeData(new DigitalData((doubleInput >> 6) & 3), 2, doubleInput)));
                    break;
                case 2:
                    if (!objectData.DataAvailable(7))
                    {
                        return false;
                    }
                    doubleInput = objectData.ParseUInt8Data(ref pos);
                    DateTime timeStamp = objectData.ParseDateTimeData(ref pos);
                    AseTypeData aseData = new AseTypeData(new DigitalData((doubleInput >> 6) & 3), 3, doubleInput);
                    aseData.Timestamp = new VelroNex(timeStamp);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.DigitalInput2, aseData));
                    break;
                case 3:
                    if (!objectData.DataAvailable(3))
                    {
                        return false;
                    }
                    doubleInput = objectData.ParseUInt8Data(ref pos);
                    TimeSpan relTime = new TimeSpan(0, 0, 0, 0, objectData.ParseUInt16Data(ref pos));
                    timeStamp = CommonTime + relTime;
                    aseData = new AseTypeData(new DigitalData((doubleInput >> 6) & 3), 3, doubleInput);
                    aseData.Timestamp = new VelroNex(timeStamp);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.DigitalInput2, aseData));
                    break;
            }
            return true;
        }

        /// <summary>
        /// Binary output status. Variation 1 stores a single point holding the whole packed byte
        /// with a width of numPoints bits, while objectIdx is moved past every output the byte
        /// covers. Variation 2 is a flag byte per point with the state in bit 7.
        /// </summary>
        private bool ParseApplicationGroup10(ProtocolDataCollection objectData, DnpAPObject apObject, AseObjectId objectId, ref uint objectIdx)
        {
            // Same cap as group 1: at most eight outputs per byte, and exactly one when an index
            // prefix is present.
            uint numPoints = Math.Min(8, NumberPoints(apObject) - objectIdx);
            if (apObject.Qualifier.PrefixCode != 0)
            {
                numPoints = 1;
            }

            int pos = 0;
            uint binaryOutput;
            switch (apObject.Variation)
            {
                case 1:
                    binaryOutput = objectData.ParseUInt8Data(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.DigitalOutputStatus, new AseTypeData(new DigitalData(binaryOutput), (int)numPoints)));
                    objectIdx += numPoints - 1;
                    break;
                case 2:
                    binaryOutput = objectData.ParseUInt8Data(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.DigitalOutputStatus, new AseTypeData(new DigitalData((binaryOutput >> 7) & 1), 1, (ulong)binaryOutput)));
                    break;
            }
            return true;
        }

        /// <summary>
        /// Binary output events: a flag byte with the state in bit 7, and in variation 2 six bytes
        /// of time after it.
        /// </summary>
        private bool ParseApplicationGroup11(ProtocolDataCollection objectData, DnpAPObject apObject, AseObjectId objectId)
        {
            int pos = 0;
            uint binaryOutput;
            switch (apObject.Variation)
            {
                case 1:
                    binaryOutput = objectData.ParseUInt8Data(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.DigitalOutputStatus, new AseTypeData(new DigitalData((binaryOutput >> 7) & 1), 1, binaryOutput)));
                    break;
                case 2:
                    if (!objectData.DataAvailable(7))
                    {
                        return false;
                    }
                    binaryOutput = objectData.ParseUInt8Data(ref pos);
                    DateTime timeStamp = objectData.ParseDateTimeData(ref pos);
                    AseTypeData aseData = new AseTypeData(new DigitalData((binaryOutput >> 7) & 1), 1, binaryOutput);
                    aseData.Timestamp = new VelroNex(timeStamp);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.DigitalOutputStatus, aseData));
                    break;
            }
            return true;
        }

        /// <summary>
        /// Control relay output blocks (variations 1 and 2) and packed pattern masks (variation 3).
        /// A block is 11 bytes: control code, count, 32-bit on time, 32-bit off time and status
        /// byte. All of these are kept on the DnpRelayControl attached to the point.
        /// </summary>
        private bool ParseApplicationGroup12(ProtocolDataCollection objectData, DnpAPObject apObject, AseObjectId objectId, ref uint objectIdx)
        {
            uint numPoints = Math.Min(8, NumberPoints(apObject) - objectIdx);
            if (apObject.Qualifier.PrefixCode != 0)
            {
                numPoints = 1;
            }

            int pos = 0;
            switch (apObject.Variation)
            {
                case 1:
                case 2:
                    if (!objectData.DataAvailable(11))
                    {
                        return false;
                    }
                    DnpRelayControl relayControl = new DnpRelayControl();

                    relayControl.ControlCode = objectData.ParseUInt8Data(ref pos);
                    relayControl.Count = objectData.ParseUInt8Data(ref pos);
                    relayControl.OnTime = objectData.ParseUInt32Data(ref pos);
                    relayControl.OffTime = objectData.ParseUInt32Data(ref pos);
                    relayControl.Status = (Dnp.ControlStatus)objectData.ParseUInt8Data(ref pos);

                    // The point value is derived only from the listed control codes. 0x41 and 0x03
                    // give 1; 0x04 and 0x81 give 0; 0x01 keeps the initial 0 as Momentary. Every
                    // other code keeps 0 with relay type Echo.
                    AseTypeData relayData = new AseTypeData(0);
                    switch (relayControl.ControlCode)
                    {
                        case 0x41:
                            relayData = new AseTypeData(1);
                            relayControl.RelayType = Dnp.APRelayType.Breaker;
                            break;
                        case 0x04:
                            relayData = new AseTypeData(0);
                            relayControl.RelayType = Dnp.APRelayType.Latching;
                            break;
                        case 0x03:
                            relayData = new AseTypeData(1);
                            relayControl.RelayType = Dnp.APRelayType.Latching;
                            break;
                        case 0x01:
                            relayControl.RelayType = Dnp.APRelayType.Momentary;
                            break;
                        case 0x81:
                            relayData = new AseTypeData(0);
                            relayControl.RelayType = Dnp.APRelayType.Breaker;
                            break;
                        default:
                            relayControl.RelayType = Dnp.APRelayType.Echo;
                            break;
                    }

                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.DigitalOutput, relayData, relayControl));
                    break;
                case 3:
                    // Handled like group 10 variation 1: one point for the byte, numPoints bits
                    // wide, with objectIdx advanced past the rest.
                    uint binaryOutput = objectData.ParseUInt8Data(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.DigitalOutput, new AseTypeData(new DigitalData(binaryOutput), (int)numPoints)));
                    objectIdx += numPoints - 1;
                    break;
            }
            return true;
        }

        /// <summary>
        /// Binary output command events use the same two layouts as group 11.
        /// </summary>
        private bool ParseApplicationGroup13(ProtocolDataCollection objectData, DnpAPObject apObject, AseObjectId objectId)
        {
            int pos = 0;
            uint binaryOutput;
            switch (apObject.Variation)
            {
                case 1:
                    binaryOutput = objectData.ParseUInt8Data(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.DigitalOutputStatus, new AseTypeData(new DigitalData((binaryOutput >> 7) & 1), 1, binaryOutput)));
                    break;
                case 2:
                    if (!objectData.DataAvailable(7))
                    {
                        return false;
                    }
                    binaryOutput = objectData.ParseUInt8Data(ref pos);
                    DateTime timeStamp = objectData.ParseDateTimeData(ref pos);
                    AseTypeData aseData = new AseTypeData(new DigitalData((binaryOutput >> 7) & 1), 1, binaryOutput);
                    aseData.Timestamp = new VelroNex(timeStamp);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.DigitalOutputStatus, aseData));
                    break;
            }
            return true;
        }

        /// <summary>
        /// Counters. The variations come in pairs that share a byte layout: 1/3 and 2/4 are a flag
        /// byte plus a 32- or 16-bit count (5 or 3 bytes), and 5/7 and 6/8 are the bare count (4 or
        /// 2 bytes). Every form is stored as AccumulatorInputCurrent.
        /// </summary>
        private bool ParseApplicationGroup20(ProtocolDataCollection objectData, DnpAPObject apObject, AseObjectId objectId)
        {
            int pos = 0;
            ulong flags;
            uint counter;
            ushort counter16;
            switch (apObject.Variation)
            {
                case 1:
                case 3:
                    if (!objectData.DataAvailable(5))
                    {
                        return false;
                    }
                    flags = objectData.ParseUInt8Data(ref pos);
                    counter = objectData.ParseUInt32Data(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.AccumulatorInputCurrent, counter, flags));
                    break;

                case 2:
                case 4:
                    if (!objectData.DataAvailable(3))
                    {
                        return false;
                    }
                    flags = objectData.ParseUInt8Data(ref pos);
                    counter16 = objectData.ParseUInt16Data(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.AccumulatorInputCurrent, counter16, flags));
                    break;

                case 5:
                case 7:
                    if (!objectData.DataAvailable(4))
                    {
                        return false;
                    }
                    counter = objectData.ParseUInt32Data(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.AccumulatorInputCurrent, counter));
                    break;

                case 6:
                case 8:
                    if (!objectData.DataAvailable(2))
                    {
                        return false;
                    }
                    counter16 = objectData.ParseUInt16Data(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.AccumulatorInputCurrent, counter16));
                    break;
            }
            return true;
        }

        /// <summary>
        /// Frozen counters, stored as AccumulatorInput. Besides the group 20 layouts (as 1/3, 2/4,
        /// 9/11 and 10/12), it has timed forms 5/7 and 6/8 that append six bytes of time. Those
        /// make 1 + 4 + 6 = 11 and 1 + 2 + 6 = 9 bytes.
        /// </summary>
        private bool ParseApplicationGroup21(ProtocolDataCollection objectData, DnpAPObject apObject, AseObjectId objectId)
        {
            int pos = 0;
            ulong flags;
            uint counter;
            ushort counter16;
            DateTime timeStamp;
            switch (apObject.Variation)
            {
                case 1:
                case 3:
                    if (!objectData.DataAvailable(5))
                    {
                        return false;
                    }
                    flags = objectData.ParseUInt8Data(ref pos);
                    counter = objectData.ParseUInt32Data(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.AccumulatorInput, counter, flags));
                    break;

                case 2:
                case 4:
                    if (!objectData.DataAvailable(3))
                    {
                        return false;
                    }
                    flags = objectData.ParseUInt8Data(ref pos);
                    counter16 = objectData.ParseUInt16Data(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.AccumulatorInput, counter16, flags));
                    break;

                case 5:
                case 7:
                    if (!objectData.DataAvailable(11))
                    {
                        return false;
                    }
                    flags = objectData.ParseUInt8Data(ref pos);
                    counter = objectData.ParseUInt32Data(ref pos);
                    timeStamp = objectData.ParseDateTimeData(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.AccumulatorInput, counter, flags, timeStamp));
                    break;

                case 6:
                case 8:
                    if (!objectData.DataAvailable(9))
                    {
                        return false;
                    }
                    flags = objectData.ParseUInt8Data(ref pos);
                    counter16 = objectData.ParseUInt16Data(ref pos);
                    timeStamp = objectData.ParseDateTimeData(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.AccumulatorInput, counter16, flags, timeStamp));
                    break;

                case 9:
                case 11:
                    if (!objectData.DataAvailable(4))
                    {
                        return false;
                    }
                    counter = objectData.ParseUInt32Data(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.AccumulatorInput, counter));
                    break;

                case 10:
                case 12:
                    if (!objectData.DataAvailable(2))
                    {
                        return false;
                    }
                    counter16 = objectData.ParseUInt16Data(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.AccumulatorInput, counter16));
                    break;
            }
            return true;
        }

        /// <summary>
        /// Counter events use the flagged layouts of group 21, with and without time, but are
        /// stored as AccumulatorInputCurrent. This group has no flagless variations.
        /// </summary>
        private bool ParseApplicationGroup22(ProtocolDataCollection objectData, DnpAPObject apObject, AseObjectId objectId)
        {
            int pos = 0;
            ulong flags;
            uint counter;
            ushort counter16;
            DateTime timeStamp;
            switch (apObject.Variation)
            {
                case 1:
                case 3:
                    if (!objectData.DataAvailable(5))
                    {
                        return false;
                    }
                    flags = objectData.ParseUInt8Data(ref pos);
                    counter = objectData.ParseUInt32Data(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.AccumulatorInputCurrent, counter, flags));
                    break;

                case 2:
                case 4:
                    if (!objectData.DataAvailable(3))
                    {
                        return false;
                    }
                    flags = objectData.ParseUInt8Data(ref pos);
                    counter16 = objectData.ParseUInt16Data(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.AccumulatorInputCurrent, counter16, flags));
                    break;

                case 5:
                case 7:
                    if (!objectData.DataAvailable(11))
                    {
                        return false;
                    }
                    flags = objectData.ParseUInt8Data(ref pos);
                    counter = objectData.ParseUInt32Data(ref pos);
                    timeStamp = objectData.ParseDateTimeData(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.AccumulatorInputCurrent, counter, flags, timeStamp));
                    break;

                case 6:
                case 8:
                    if (!objectData.DataAvailable(9))
                    {
                        return false;
                    }
                    flags = objectData.ParseUInt8Data(ref pos);
                    counter16 = objectData.ParseUInt16Data(ref pos);
                    timeStamp = objectData.ParseDateTimeData(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.AccumulatorInputCurrent, counter16, flags, timeStamp));
                    break;
            }
            return true;
        }

        /// <summary>
        /// Frozen counter events: the same four layouts as group 22, stored as AccumulatorInput.
        /// </summary>
        private bool ParseApplicationGroup23(ProtocolDataCollection objectData, DnpAPObject apObject, AseObjectId objectId)
        {
            int pos = 0;
            ulong flags;
            uint counter;
            ushort counter16;
            DateTime timeStamp;
            switch (apObject.Variation)
            {
                case 1:
                case 3:
                    if (!objectData.DataAvailable(5))
                    {
                        return false;
                    }
                    flags = objectData.ParseUInt8Data(ref pos);
                    counter = objectData.ParseUInt32Data(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.AccumulatorInput, counter, flags));
                    break;

                case 2:
                case 4:
                    if (!objectData.DataAvailable(3))
                    {
                        return false;
                    }
                    flags = objectData.ParseUInt8Data(ref pos);
                    counter16 = objectData.ParseUInt16Data(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.AccumulatorInput, counter16, flags));
                    break;

                case 5:
                case 7:
                    if (!objectData.DataAvailable(11))
                    {
                        return false;
                    }
                    flags = objectData.ParseUInt8Data(ref pos);
                    counter = objectData.ParseUInt32Data(ref pos);
                    timeStamp = objectData.ParseDateTimeData(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.AccumulatorInput, counter, flags, timeStamp));
                    break;

                case 6:
                case 8:
                    if (!objectData.DataAvailable(9))
                    {
                        return false;
                    }
                    flags = objectData.ParseUInt8Data(ref pos);
                    counter16 = objectData.ParseUInt16Data(ref pos);
                    timeStamp = objectData.ParseDateTimeData(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.AccumulatorInput, counter16, flags, timeStamp));
                    break;
            }
            return true;
        }

        /// <summary>
        /// Signed analog inputs. Variations 1 and 2 are a 32- or 16-bit value with a flag byte (5
        /// or 3 bytes), and 3 and 4 are the same without the flag (4 or 2). Variations 5 and 6 are
        /// a single- or double-precision float with a flag byte (5 or 9).
        /// </summary>
        private bool ParseApplicationGroup30(ProtocolDataCollection objectData, DnpAPObject apObject, AseObjectId objectId)
        {
            int pos = 0;
            ulong flags;
            int counter;
            short counter16;
            switch (apObject.Variation)
            {
                case 1:
                    if (!objectData.DataAvailable(5))
                    {
                        return false;
                    }
                    flags = objectData.ParseUInt8Data(ref pos);
                    counter = objectData.ParseInt32IntData(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.AnalogInput, counter, flags));
                    break;
                case 2:
                    if (!objectData.DataAvailable(3))
                    {
                        return false;
                    }
                    flags = objectData.ParseUInt8Data(ref pos);
                    counter16 = objectData.ParseInt16Data(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.AnalogInput, counter16, flags));
                    break;
                case 3:
                    if (!objectData.DataAvailable(4))
                    {
                        return false;
                    }
                    counter = objectData.ParseInt32IntData(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.AnalogInput, counter));
                    break;
                case 4:
                    if (!objectData.DataAvailable(2))
                    {
                        return false;
                    }
                    counter16 = objectData.ParseInt16Data(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.AnalogInput, counter16));
                    break;
                case 5:
                    if (!objectData.DataAvailable(5))
                    {
                        return false;
                    }
                    flags = objectData.ParseUInt8Data(ref pos);
                    Single counterSingle = objectData.ParseFloatingPoint32Data(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.AnalogInput, counterSingle, flags));
                    break;
                case 6:
                    if (!objectData.DataAvailable(9))
                    {
                        return false;
                    }
                    flags = objectData.ParseUInt8Data(ref pos);
                    Double counterDouble = objectData.ParseFloatingPoint64Data(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.AnalogInput, counterDouble, flags));
                    break;
            }
            return true;
        }

        /// <summary>
        /// Frozen analog inputs: the flagged integer forms, their timed forms with six extra bytes
        /// (11 and 9), the flagless integer forms, and flagged single and double floats.
        /// </summary>
        private bool ParseApplicationGroup31(ProtocolDataCollection objectData, DnpAPObject apObject, AseObjectId objectId)
        {
            int pos = 0;
            ulong flags;
            int counter;
            short counter16;
            DateTime timeStamp;
            switch (apObject.Variation)
            {
                case 1:
                    if (!objectData.DataAvailable(5))
                    {
                        return false;
                    }
                    flags = objectData.ParseUInt8Data(ref pos);
                    counter = objectData.ParseInt32IntData(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.AnalogInput, counter, flags));
                    break;
                case 2:
                    if (!objectData.DataAvailable(3))
                    {
                        return false;
                    }
                    flags = objectData.ParseUInt8Data(ref pos);
                    counter16 = objectData.ParseInt16Data(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.AnalogInput, counter16, flags));
                    break;
                case 3:
                    if (!objectData.DataAvailable(11))
                    {
                        return false;
                    }
                    flags = objectData.ParseUInt8Data(ref pos);
                    counter = objectData.ParseInt32IntData(ref pos);
                    timeStamp = objectData.ParseDateTimeData(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.AnalogInput, counter, flags, timeStamp));
                    break;
                case 4:
                    if (!objectData.DataAvailable(9))
                    {
                        return false;
                    }
                    flags = objectData.ParseUInt8Data(ref pos);
                    counter16 = objectData.ParseInt16Data(ref pos);
                    timeStamp = objectData.ParseDateTimeData(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.AnalogInput, counter16, flags, timeStamp));
                    break;
                case 5:
                    if (!objectData.DataAvailable(4))
                    {
                        return false;
                    }
                    counter = objectData.ParseInt32IntData(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.AnalogInput, counter));
                    break;
                case 6:
                    if (!objectData.DataAvailable(2))
                    {
                        return false;
                    }
                    counter16 = objectData.ParseInt16Data(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.AnalogInput, counter16));
                    break;
                case 7:
                    if (!objectData.DataAvailable(5))
                    {
                        return false;
                    }
                    flags = objectData.ParseUInt8Data(ref pos);
                    Single counterSingle = objectData.ParseFloatingPoint32Data(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.AnalogInput, counterSingle, flags));
                    break;
                case 8:
                    if (!objectData.DataAvailable(9))
                    {
                        return false;
                    }
                    flags = objectData.ParseUInt8Data(ref pos);
                    Double counterDouble = objectData.ParseFloatingPoint64Data(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.AnalogInput, counterDouble, flags));
                    break;
            }
            return true;
        }

        /// <summary>
        /// Analog input events, also used for group 33. Each value type appears without and with a
        /// trailing six-byte time. Example: variation 8 is 1 flag + 8 double + 6 time = 15 bytes.
        /// </summary>
        private bool ParseApplicationGroup32(ProtocolDataCollection objectData, DnpAPObject apObject, AseObjectId objectId)
        {
            int pos = 0;
            ulong flags;
            int counter;
            short counter16;
            DateTime timeStamp;
            Single valueSingle;
            Double valueDouble;
            switch (apObject.Variation)
            {
                case 1:
                    if (!objectData.DataAvailable(5))
                    {
                        return false;
                    }
                    flags = objectData.ParseUInt8Data(ref pos);
                    counter = objectData.ParseInt32IntData(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.AnalogInput, counter, flags));
                    break;
                case 2:
                    if (!objectData.DataAvailable(3))
                    {
                        return false;
                    }
                    flags = objectData.ParseUInt8Data(ref pos);
                    counter16 = objectData.ParseInt16Data(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.AnalogInput, counter16, flags));
                    break;
                case 3:
                    if (!objectData.DataAvailable(11))
                    {
                        return false;
                    }
                    flags = objectData.ParseUInt8Data(ref pos);
                    counter = objectData.ParseInt32IntData(ref pos);
                    timeStamp = objectData.ParseDateTimeData(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.AnalogInput, counter, flags, timeStamp));
                    break;
                case 4:
                    if (!objectData.DataAvailable(9))
                    {
                        return false;
                    }
                    flags = objectData.ParseUInt8Data(ref pos);
                    counter16 = objectData.ParseInt16Data(ref pos);
                    timeStamp = objectData.ParseDateTimeData(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.AnalogInput, counter16, flags, timeStamp));
                    break;
                case 5:
                    if (!objectData.DataAvailable(5))
                    {
                        return false;
                    }
                    flags = objectData.ParseUInt8Data(ref pos);
                    valueSingle = objectData.ParseFloatingPoint32Data(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.AnalogInput, valueSingle, flags));
                    break;
                case 6:
                    if (!objectData.DataAvailable(9))
                    {
                        return false;
                    }
                    flags = objectData.ParseUInt8Data(ref pos);
                    valueDouble = objectData.ParseFloatingPoint64Data(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.AnalogInput, valueDouble, flags));
                    break;
                case 7:
                    if (!objectData.DataAvailable(11))
                    {
                        return false;
                    }
                    flags = objectData.ParseUInt8Data(ref pos);
                    valueSingle = objectData.ParseFloatingPoint32Data(ref pos);
                    timeStamp = objectData.ParseDateTimeData(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.AnalogInput, valueSingle, flags, timeStamp));
                    break;
                case 8:
                    if (!objectData.DataAvailable(15))
                    {
                        return false;
                    }
                    flags = objectData.ParseUInt8Data(ref pos);
                    valueDouble = objectData.ParseFloatingPoint64Data(ref pos);
                    timeStamp = objectData.ParseDateTimeData(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.AnalogInput, valueDouble, flags, timeStamp));
                    break;

            }
            return true;
        }

        /// <summary>
        /// Dead bands carry no flag byte: a 16-bit, 32-bit or single-precision value alone.
        /// </summary>
        private bool ParseApplicationGroup34(ProtocolDataCollection objectData, DnpAPObject apObject, AseObjectId objectId)
        {
            int pos = 0;
            switch (apObject.Variation)
            {
                case 1:
                    if (!objectData.DataAvailable(2))
                    {
                        return false;
                    }
                    short deadBand16 = objectData.ParseInt16Data(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.DeadBand, deadBand16));
                    break;
                case 2:
                    if (!objectData.DataAvailable(4))
                    {
                        return false;
                    }
                    int deadBand = objectData.ParseInt32IntData(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.DeadBand, deadBand));
                    break;
                case 3:
                    if (!objectData.DataAvailable(4))
                    {
                        return false;
                    }
                    Single deadBandSingle = objectData.ParseFloatingPoint32Data(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.DeadBand, deadBandSingle));
                    break;
            }
            return true;
        }

        /// <summary>
        /// Analog output status: a flag byte followed by a 32-bit, 16-bit, single or double value.
        /// </summary>
        private bool ParseApplicationGroup40(ProtocolDataCollection objectData, DnpAPObject apObject, AseObjectId objectId)
        {
            int pos = 0;
            ulong flags;
            switch (apObject.Variation)
            {
                case 1:
                    if (!objectData.DataAvailable(5))
                    {
                        return false;
                    }
                    flags = objectData.ParseUInt8Data(ref pos);
                    int point = objectData.ParseInt32IntData(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.AnalogOutputStatus, point, flags));
                    break;
                case 2:
                    if (!objectData.DataAvailable(3))
                    {
                        return false;
                    }
                    flags = objectData.ParseUInt8Data(ref pos);
                    short point16 = objectData.ParseInt16Data(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.AnalogOutputStatus, point16, flags));
                    break;
                case 3:
                    if (!objectData.DataAvailable(5))
                    {
                        return false;
                    }
                    flags = objectData.ParseUInt8Data(ref pos);
                    Single pointSingle = objectData.ParseFloatingPoint32Data(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.AnalogOutputStatus, pointSingle, flags));
                    break;
                case 4:
                    if (!objectData.DataAvailable(9))
                    {
                        return false;
                    }
                    flags = objectData.ParseUInt8Data(ref pos);
                    double pointDouble = objectData.ParseFloatingPoint64Data(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.AnalogOutputStatus, pointDouble, flags));
                    break;
            }
            return true;
        }

        /// <summary>
        /// Analog output commands put the value first and the control status byte last, e.g.
        /// variation 2 is 2 value bytes + 1 status byte = 3. The status goes on a fresh
        /// DnpRelayControl whose other fields keep their defaults.
        /// </summary>
        private bool ParseApplicationGroup41(ProtocolDataCollection objectData, DnpAPObject apObject, AseObjectId objectId)
        {
            int pos = 0;
            DnpRelayControl relayControl = new DnpRelayControl();
            switch (apObject.Variation)
            {
                case 1:
                    if (!objectData.DataAvailable(5))
                    {
                        return false;
                    }
                    int output = objectData.ParseInt32IntData(ref pos);
                    relayControl.Status = (Dnp.ControlStatus)objectData.ParseUInt8Data(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.AnalogOutput, new AseTypeData(output), relayControl));
                    break;
                case 2:
                    if (!objectData.DataAvailable(3))
                    {
                        return false;
                    }
                    short output16 = objectData.ParseInt16Data(ref pos);
                    relayControl.Status = (Dnp.ControlStatus)objectData.ParseUInt8Data(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.AnalogOutput, new AseTypeData(output16), relayControl));
                    break;
                case 3:
                    if (!objectData.DataAvailable(5))
                    {
                        return false;
                    }
                    Single pointSingle = objectData.ParseFloatingPoint32Data(ref pos);
                    relayControl.Status = (Dnp.ControlStatus)objectData.ParseUInt8Data(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.AnalogOutput, new AseTypeData(pointSingle), relayControl));
                    break;
                case 4:
                    if (!objectData.DataAvailable(9))
                    {
                        return false;
                    }
                    double pointDouble = objectData.ParseFloatingPoint64Data(ref pos);
                    relayControl.Status = (Dnp.ControlStatus)objectData.ParseUInt8Data(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.AnalogOutput, new AseTypeData(pointDouble), relayControl));
                    break;
            }
            return true;
        }

        /// <summary>
        /// Analog output events (also used for group 43), with the same eight layouts as group 32
        /// but stored as AnalogOutputStatus.
        /// </summary>
        private bool ParseApplicationGroup42(ProtocolDataCollection objectData, DnpAPObject apObject, AseObjectId objectId)
        {
            int pos = 0;
            ulong flags;
            int point;
            short point16;
            DateTime timeStamp;
            Single pointSingle;
            Double pointDouble;
            switch (apObject.Variation)
            {
                case 1:
                    if (!objectData.DataAvailable(5))
                    {
                        return false;
                    }
                    flags = objectData.ParseUInt8Data(ref pos);
                    point = objectData.ParseInt32IntData(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.AnalogOutputStatus, point, flags));
                    break;
                case 2:
                    if (!objectData.DataAvailable(3))
                    {
                        return false;
                    }
                    flags = objectData.ParseUInt8Data(ref pos);
                    point16 = objectData.ParseInt16Data(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.AnalogOutputStatus, point16, flags));
                    break;
                case 3:
                    if (!objectData.DataAvailable(11))
                    {
                        return false;
                    }
                    flags = objectData.ParseUInt8Data(ref pos);
                    point = objectData.ParseInt32IntData(ref pos);
                    timeStamp = objectData.ParseDateTimeData(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.AnalogOutputStatus, point, flags, timeStamp));
                    break;
                case 4:
                    if (!objectData.DataAvailable(9))
                    {
                        return false;
                    }
                    flags = objectData.ParseUInt8Data(ref pos);
                    point16 = objectData.ParseInt16Data(ref pos);
                    timeStamp = objectData.ParseDateTimeData(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.AnalogOutputStatus, point16, flags, timeStamp));
                    break;
                case 5:
                    if (!objectData.DataAvailable(5))
                    {
                        return false;
                    }
                    flags = objectData.ParseUInt8Data(ref pos);
                    pointSingle = objectData.ParseFloatingPoint32Data(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.AnalogOutputStatus, pointSingle, flags));
                    break;
                case 6:
                    if (!objectData.DataAvailable(9))
                    {
                        return false;
                    }
                    flags = objectData.ParseUInt8Data(ref pos);
                    pointDouble = objectData.ParseFloatingPoint64Data(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.AnalogOutputStatus, pointDouble, flags));
                    break;
                case 7:
                    if (!objectData.DataAvailable(11))
                    {
                        return false;
                    }
                    flags = objectData.ParseUInt8Data(ref pos);
                    pointSingle = objectData.ParseFloatingPoint32Data(ref pos);
                    timeStamp = objectData.ParseDateTimeData(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.AnalogOutputStatus, pointSingle, flags, timeStamp));
                    break;
                case 8:
                    if (!objectData.DataAvailable(15))
                    {
                        return false;
                    }
                    flags = objectData.ParseUInt8Data(ref pos);
                    pointDouble = objectData.ParseFloatingPoint64Data(ref pos);
                    timeStamp = objectData.ParseDateTimeData(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.AnalogOutputStatus, pointDouble, flags, timeStamp));
                    break;

            }
            return true;
        }

        /// <summary>
        /// Absolute time objects: variations 1 and 3 are a six-byte time, and variation 2 adds a
        /// 32-bit interval after it (10 bytes).
        /// </summary>
        private bool ParseApplicationGroup50(ProtocolDataCollection objectData, DnpAPObject apObject, AseObjectId objectId)
        {
            int pos = 0;
            DateTime timeStamp;
            switch (apObject.Variation)
            {
                case 1:
                case 3:
                    if (!objectData.DataAvailable(6))
                    {
                        return false;
                    }
                    timeStamp = objectData.ParseDateTimeData(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.Unknown, timeStamp));
                    break;
                case 2:
                    if (!objectData.DataAvailable(10))
                    {
                        return false;
                    }
                    timeStamp = objectData.ParseDateTimeData(ref pos);
                    int timeInterval = objectData.ParseInt32IntData(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.Unknown, timeInterval, timeStamp));
                    break;
            }
            return true;
        }

        /// <summary>
        /// Common time of occurrence. Besides being added as a point, the time becomes CommonTime.
        /// Every later relative-time event parsed by this instance is offset from it until the next
        /// group 51 object replaces it.
        /// </summary>
        private bool ParseApplicationGroup51(ProtocolDataCollection objectData, DnpAPObject apObject, AseObjectId objectId)
        {
            int pos = 0;
            switch (apObject.Variation)
            {
                case 1:
                case 2:
                    if (!objectData.DataAvailable(6))
                    {
                        return false;
                    }
                    // Written before the point is built, so the point and the shared base time
                    // hold the same value.
                    this.CommonTime = objectData.ParseDateTimeData(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.Unknown, this.CommonTime));
                    break;
            }
            return true;
        }

        /// <summary>
        /// Time delay: variation 1 stores the 16-bit value unchanged, and variation 2 divides it by
        /// 1000, so a raw 1500 becomes 1.5. Both are stored as Single.
        /// </summary>
        private bool ParseApplicationGroup52(ProtocolDataCollection objectData, DnpAPObject apObject, AseObjectId objectId)
        {
            int pos = 0;
            Single timeDelay;
            switch (apObject.Variation)
            {
                case 1:
                    if (!objectData.DataAvailable(2))
                    {
                        return false;
                    }
                    timeDelay = objectData.ParseUInt16Data(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.Unknown, timeDelay));
                    break;
                case 2:
                    if (!objectData.DataAvailable(2))
                    {
                        return false;
                    }
                    timeDelay = (Single)objectData.ParseUInt16Data(ref pos) / 1000;
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.Unknown, timeDelay));
                    break;
            }
            return true;
        }

        /// <summary>
        /// File control objects. Several variations place strings by an offset and length pair
        /// inside the object. Such a string is read only when offset + length fits in objectSize
        /// and that many bytes are present; otherwise it stays unset and the point is still added.
        /// The two-argument DataAvailable is given each variation's fixed part together with
        /// objectSize.
        /// </summary>
        private bool ParseApplicationGroup70(ProtocolDataCollection objectData, DnpAPObject apObject, AseObjectId objectId, uint objectSize)
        {
            int pos = 0;
            AseTypeData aType;
            DnpFileOperations fileOp;
            int offset1, offset2;
            ushort length1, length2;
            switch (apObject.Variation)
            {
                // Variation 1 completes at 34 bytes and keeps them as raw bytes.
                case 1:
                    if (!objectData.DataAvailable(34))
                    {
                        return false;
                    }
                    aType = new AseTypeData(objectData.ParseByteVectorData(ref pos));
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.Unknown, aType));
                    break;
                case 2:
                    // Fixed part: two offset/length pairs (8 bytes) and a 32-bit authentication
                    // key, 12 bytes in all.
                    if (!objectData.DataAvailable(12, (int)objectSize))
                    {
                        return false;
                    }
                    fileOp = new DnpFileOperations();
                    offset1 = objectData.ParseUInt16Data(ref pos);
                    length1 = objectData.ParseUInt16Data(ref pos);
                    offset2 = objectData.ParseUInt16Data(ref pos);
                    length2 = objectData.ParseUInt16Data(ref pos);
                    fileOp.AuthenticationKey = objectData.ParseUInt32Data(ref pos);
                    // The offset is a byte position inside objectData and is used as the read
                    // cursor. Example: offset 12 and length 4 read bytes 12 to 15, and objectSize
                    // must be at least 16.
                    if ((offset1 + length1 <= objectSize) && objectData.DataAvailable(offset1 + length1))
                    {
                        fileOp.UserName = objectData.ParseStringData(ref offset1, length1);
                    }
                    if ((offset2 + length2 <= objectSize) && objectData.DataAvailable(offset2 + length2))
                    {
                        fileOp.Password = objectData.ParseStringData(ref offset2, length2);
                    }
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.Unknown, fileOp));
                    break;
                case 3:
                    // Fixed part of 26 bytes: name offset and length, a six-byte creation time,
                    // permissions, authentication key, file size, operational mode, maximum block
                    // size and request id.
                    if (!objectData.DataAvailable(26, (int)objectSize))
                    {
                        return false;
                    }
                    fileOp = new DnpFileOperations();
                    offset1 = objectData.ParseUInt16Data(ref pos);
                    length1 = objectData.ParseUInt16Data(ref pos);
                    fileOp.TimeOfCreation = objectData.ParseDateTimeData(ref pos);
                    fileOp.Permissions = (Dnp.FilePermissions)objectData.ParseUInt16Data(ref pos);
                    fileOp.AuthenticationKey = objectData.ParseUInt32Data(ref pos);
                    fileOp.FileSize = objectData.ParseUInt32Data(ref pos);
                    fileOp.OperationalMode = (Dnp.FileOperationalModes)objectData.ParseUInt16Data(ref pos);
                    fileOp.MaxBlockSize = objectData.ParseUInt16Data(ref pos);
                    fileOp.RequestId = objectData.ParseUInt16Data(ref pos);
                    if ((offset1 + length1 <= objectSize) && objectData.DataAvailable(pos + length1))
                    {
                        fileOp.RemoteFileName = objectData.ParseStringData(ref offset1, length1);
                    }
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.Unknown, fileOp));
                    break;
                case 4:
                    // File command status: handle 4 + size 4 + block size 2 + request id 2 +
                    // status 1 = 13 bytes. Any bytes beyond that are read as optional text.
                    if (!objectData.DataAvailable(13, (int)objectSize))
                    {
                        return false;
                    }
                    fileOp = new DnpFileOperations();
                    fileOp.FileHandle = objectData.ParseUInt32Data(ref pos);
                    fileOp.FileSize = objectData.ParseUInt32Data(ref pos);
                    fileOp.MaxBlockSize = objectData.ParseUInt16Data(ref pos);
                    fileOp.RequestId = objectData.ParseUInt16Data(ref pos);
                    fileOp.StatusCode = (Dnp.FileStatus)objectData.ParseUInt8Data(ref pos);
                    if (objectSize > 13)
                    {
                        fileOp.OptionalText = objectData.ParseStringData(ref pos);
                    }
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.Unknown, fileOp));
                    break;
                case 5:
                    // File transport: handle and block number (8 bytes), followed by the file data
                    // when objectSize exceeds 8.
                    if (!objectData.DataAvailable(8, (int)objectSize))
                    {
                        return false;
                    }
                    fileOp = new DnpFileOperations();
                    fileOp.FileHandle = objectData.ParseUInt32Data(ref pos);
                    fileOp.BlockNumber = objectData.ParseUInt32Data(ref pos);
                    if (objectSize > 8)
                    {
                        fileOp.FileData = objectData.ParseByteVectorData(ref pos);
                    }
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.Unknown, fileOp));
                    break;
                case 6:
                    // Transport status adds a status byte to the variation 5 header, so the data
                    // starts after 9 bytes.
                    if (!objectData.DataAvailable(9, (int)objectSize))
                    {
                        return false;
                    }
                    fileOp = new DnpFileOperations();
                    fileOp.FileHandle = objectData.ParseUInt32Data(ref pos);
                    fileOp.BlockNumber = objectData.ParseUInt32Data(ref pos);
                    fileOp.StatusCode = (Dnp.FileStatus)objectData.ParseUInt8Data(ref pos);
                    if (objectSize > 9)
                    {
                        fileOp.FileData = objectData.ParseByteVectorData(ref pos);
                    }
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.Unknown, fileOp));
                    break;
                case 7:
                    // File descriptor: 20 fixed bytes before the name, namely offset, length,
                    // type, 32-bit size, six-byte time, permissions and request id.
                    if (!objectData.DataAvailable(20, (int)objectSize))
                    {
                        return false;
                    }
                    fileOp = new DnpFileOperations();
                    offset1 = objectData.ParseUInt16Data(ref pos);
                    length1 = objectData.ParseUInt16Data(ref pos);
                    fileOp.FileType = (Dnp.FileTypes)objectData.ParseUInt16Data(ref pos);
                    fileOp.FileSize = objectData.ParseUInt32Data(ref pos);
                    fileOp.TimeOfCreation = objectData.ParseDateTimeData(ref pos);
                    fileOp.Permissions = (Dnp.FilePermissions)objectData.ParseUInt16Data(ref pos);
                    fileOp.RequestId = objectData.ParseUInt16Data(ref pos);
                    if ((offset1 + length1 <= objectSize) && objectData.DataAvailable(offset1 + length1))
                    {
                        fileOp.RemoteFileName = objectData.ParseStringData(ref offset1, length1);
                    }
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.Unknown, fileOp));
                    break;
                case 8:
                    // The whole object is a file specification string, read once objectSize bytes
                    // are present.
                    if (!objectData.DataAvailable((int)objectSize))
                    {
                        return false;
                    }
                    fileOp = new DnpFileOperations();
                    fileOp.FileSpecification = objectData.ParseStringData(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.Unknown, fileOp));
                    break;
            }
            return true;
        }

        /// <summary>
        /// Internal indications, handled like group 10 variation 1. One point per byte holds up to
        /// eight indication bits with width numPoints, and objectIdx is advanced past all of them.
        /// </summary>
        private bool ParseApplicationGroup80(ProtocolDataCollection objectData, DnpAPObject apObject, AseObjectId objectId, ref uint objectIdx)
        {
            uint numPoints = Math.Min(8, NumberPoints(apObject) - objectIdx);
            if (apObject.Qualifier.PrefixCode != 0)
            {
                numPoints = 1;
            }

            int pos = 0;
            uint flags;
            switch (apObject.Variation)
            {
                case 1:
                    flags = objectData.ParseUInt8Data(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.Unknown, new AseTypeData(new DigitalData(flags), (int)numPoints)));
                    objectIdx += numPoints - 1;
                    break;
            }
            return true;
        }

        /// <summary>
        /// Reads three bytes as one unsigned value.
        /// </summary>
        private bool ParseApplicationGroup81(ProtocolDataCollection objectData, DnpAPObject apObject, AseObjectId objectId)
        {
            int pos = 0;
            uint indicators;
            switch (apObject.Variation)
            {
                case 1:
                    if (!objectData.DataAvailable(3))
                    {
                        return false;
                    }
                    indicators = (uint)objectData.ParseData(ref pos, 3);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.Unknown, indicators));
                    break;
            }
            return true;
        }

        /// <summary>
        /// Two-stage wait. The first 10 bytes are needed before the leading 16-bit count can be
        /// read.
        /// </summary>
        private bool ParseApplicationGroup82(ProtocolDataCollection objectData, DnpAPObject apObject, AseObjectId objectId)
        {
            int pos = 0;
            ushort numberTimes;
            switch (apObject.Variation)
            {
                case 1:
                    if (!objectData.DataAvailable(10))
                    {
                        return false;
                    }
                    numberTimes = objectData.ParseUInt16Data(ref pos);
                    // Then 10 + 4 × count bytes are needed. Example: a count of 3 completes at 22
                    // bytes, which are kept as raw bytes.
                    if (!objectData.DataAvailable(10 + numberTimes*4))
                    {
                        return false;
                    }
                    AseTypeData eType = new AseTypeData(objectData.ParseByteVectorData(ref pos));
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.Unknown, eType));
                    break;
            }
            return true;
        }

        /// <summary>
        /// Same two-stage wait as group 82, but with an 8-byte base.
        /// </summary>
        private bool ParseApplicationGroup83(ProtocolDataCollection objectData, DnpAPObject apObject, AseObjectId objectId)
        {
            int pos = 0;
            ushort numberTimes;
            switch (apObject.Variation)
            {
                case 1:
                    if (!objectData.DataAvailable(8))
                    {
                        return false;
                    }
                    numberTimes = objectData.ParseUInt16Data(ref pos);
                    // Variation 1 adds one byte per counted item, so a count of 5 completes at 13
                    // bytes.
                    if (!objectData.DataAvailable(8 + numberTimes))
                    {
                        return false;
                    }
                    AseTypeData eType = new AseTypeData(objectData.ParseByteVectorData(ref pos));
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.Unknown, eType));
                    break;
                case 2:
                    if (!objectData.DataAvailable(8))
                    {
                        return false;
                    }
                    numberTimes = objectData.ParseUInt16Data(ref pos);
                    // Variation 2 adds four bytes per item, so a count of 5 completes at 28 bytes.
                    if (!objectData.DataAvailable(8 + numberTimes*4))
                    {
                        return false;
                    }
                    eType = new AseTypeData(objectData.ParseByteVectorData(ref pos));
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.Unknown, eType));
                    break;
            }
            return true;
        }

        /// <summary>
        /// Data set objects (groups 85 to 88 and 90) are kept as raw bytes once objectSize bytes
        /// have arrived.
        /// </summary>
        private bool ParseApplicationGroup85(ProtocolDataCollection objectData, DnpAPObject apObject, AseObjectId objectId, uint objectSize)
        {
            int pos = 0;
            switch (apObject.Variation)
            {
                case 1:
                    if (!objectData.DataAvailable((int)objectSize))
                    {
                        return false;
                    }
                    AseTypeData dType = new AseTypeData(objectData.ParseByteVectorData(ref pos));
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.Unknown, dType));
                    break;
            }
            return true;
        }

        private bool ParseApplicationGroup86(ProtocolDataCollection objectData, DnpAPObject apObject, AseObjectId objectId, uint objectSize)
        {
            int pos = 0;
            switch (apObject.Variation)
            {
                case 1:
                case 3:
                    if (!objectData.DataAvailable((int)objectSize))
                    {
                        return false;
                    }
                    AseTypeData dType = new AseTypeData(objectData.ParseByteVectorData(ref pos));
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.Unknown, dType));
                    break;
                case 2:
                    // Variation 2 is a single byte stored as a short. It needs no length check
                    // because one byte is always present.
                    byte logError = objectData.ParseUInt8Data(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.Unknown, (short)logError));
                    break;
            }
            return true;
        }

        /// <summary>
        /// Same raw-bytes handling as group 85, waiting on objectSize.
        /// </summary>
        private bool ParseApplicationGroup87(ProtocolDataCollection objectData, DnpAPObject apObject, AseObjectId objectId, uint objectSize)
        {
            int pos = 0;
            switch (apObject.Variation)
            {
                case 1:
                    if (!objectData.DataAvailable((int)objectSize))
                    {
                        return false;
                    }
                    AseTypeData dType = new AseTypeData(objectData.ParseByteVectorData(ref pos));
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.Unknown, dType));
                    break;
            }
            return true;
        }

        /// <summary>
        /// Same raw-bytes handling as group 85, waiting on objectSize.
        /// </summary>
        private bool ParseApplicationGroup88(ProtocolDataCollection objectData, DnpAPObject apObject, AseObjectId objectId, uint objectSize)
        {
            int pos = 0;
            switch (apObject.Variation)
            {
                case 1:
                    if (!objectData.DataAvailable((int)objectSize))
                    {
                        return false;
                    }
                    AseTypeData dType = new AseTypeData(objectData.ParseByteVectorData(ref pos));
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.Unknown, dType));
                    break;
            }
            return true;
        }

        /// <summary>
        /// Same raw-bytes handling as group 85, waiting on objectSize.
        /// </summary>
        private bool ParseApplicationGroup90(ProtocolDataCollection objectData, DnpAPObject apObject, AseObjectId objectId, uint objectSize)
        {
            int pos = 0;
            switch (apObject.Variation)
            {
                case 1:
                    if (!objectData.DataAvailable((int)objectSize))
                    {
                        return false;
                    }
                    AseTypeData dType = new AseTypeData(objectData.ParseByteVectorData(ref pos));
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.Unknown, dType));
                    break;
            }
            return true;
        }

        /// <summary>
        /// Floating point objects with a 16-bit flag field, followed by a float (6 bytes in all) or
        /// a double.
        /// </summary>
        private bool ParseApplicationGroup100(ProtocolDataCollection objectData, DnpAPObject apObject, AseObjectId objectId)
        {
            int pos = 0;
            ulong flags;
            switch (apObject.Variation)
            {
                case 1:
                    if (!objectData.DataAvailable(6))
                    {
                        return false;
                    }
                    flags = objectData.ParseUInt16Data(ref pos);
                    Single pointSingle = objectData.ParseFloatingPoint32Data(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.Unknown, pointSingle, flags));
                    break;
                case 2:
                    if (!objectData.DataAvailable(11))
                    {
                        return false;
                    }
                    flags = objectData.ParseUInt16Data(ref pos);
                    Double pointDouble = objectData.ParseFloatingPoint64Data(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.Unknown, pointDouble, flags));
                    break;
            }
            return true;
        }

        /// <summary>
        /// BCD values of 2, 4 or 8 bytes. The byte count is passed to ConvertFromBcd together with
        /// the raw integer read at that width.
        /// </summary>
        private bool ParseApplicationGroup101(ProtocolDataCollection objectData, DnpAPObject apObject, AseObjectId objectId)
        {
            int pos = 0;
            ulong bcdPoint;
            switch (apObject.Variation)
            {
                case 1:
                    if (!objectData.DataAvailable(2))
                    {
                        return false;
                    }
                    bcdPoint = ProtocolDataCollection.ConvertFromBcd(objectData.ParseUInt16Data(ref pos), 2);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.Unknown, bcdPoint));
                    break;
                case 2:
                    if (!objectData.DataAvailable(4))
                    {
                        return false;
                    }
                    bcdPoint = ProtocolDataCollection.ConvertFromBcd(objectData.ParseUInt32Data(ref pos), 4);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.Unknown, bcdPoint));
                    break;
                case 3:
                    if (!objectData.DataAvailable(8))
                    {
                        return false;
                    }
                    bcdPoint = ProtocolDataCollection.ConvertFromBcd(objectData.ParseUInt64Data(ref pos), 8);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.Unknown, bcdPoint));
                    break;
            }
            return true;
        }

        /// <summary>
        /// Variation 1 is one unsigned byte.
        /// </summary>
        private bool ParseApplicationGroup102(ProtocolDataCollection objectData, DnpAPObject apObject, AseObjectId objectId)
        {
            int pos = 0;
            ulong cType;
            switch (apObject.Variation)
            {
                case 1:
                    cType = objectData.ParseUInt8Data(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.Unknown, cType));
                    break;
            }
            return true;
        }

        /// <summary>
        /// Octet strings and virtual terminal data. The variation number is the string length, so
        /// variation 5 completes after 5 bytes.
        /// </summary>
        private bool ParseApplicationGroup110(ProtocolDataCollection objectData, DnpAPObject apObject, AseObjectId objectId)
        {
            int pos = 0;
            if (!objectData.DataAvailable(apObject.Variation))
            {
                return false;
            }
            AseTypeData dType = new AseTypeData(objectData.ParseByteVectorData(ref pos, apObject.Variation));
            apObject.PointDataVector.Add(new AsePointData(objectId, PointType.Unknown, dType));
            return true;
        }

        /// <summary>
        /// Secure authentication objects. Each variation decodes its fields into a
        /// DnpAuthentication and adds it as a point. Several also verify a MAC, a signature or a
        /// key unwrap and set AuthenticationValid, or store values in AuthenticationState for later
        /// variations. The checks rely on that state having been filled in order: variation 3
        /// before 9, 5 before 6 (and 6 before the next 5), and 11 and 12 before 13 to 15.
        /// </summary>
        private bool ParseApplicationGroup120(ProtocolDataCollection objectData, DnpAPObject apObject, AseObjectId objectId, uint objectSize, 
            ProtocolDataCollection applicationData,
            string rtuName, ushort rtuId, bool network,
            Dnp.AuthenticationVersion version,
            MessageDirection direction,
            Dnp.APControl apControl,
            Dnp.APFunction apFunction)
        {
            int pos = 0;
            DnpAuthentication auth;
            switch (apObject.Variation)
            {
                case 1:
                    // Challenge: sequence 4, user 2, MAC algorithm 1 and reason 1 make 8 fixed
                    // bytes; the rest is challenge data.
                    if (!objectData.DataAvailable(8, (int)objectSize))
                    {
                        return false;
                    }
                    auth = new DnpAuthentication();
                    auth.SequenceNumber = objectData.ParseUInt32Data(ref pos);
                    auth.UserNumber = objectData.ParseUInt16Data(ref pos);
                    auth.HmacAlgorithm = (Dnp.MacAlgorithm)objectData.ParseUInt8Data(ref pos);
                    auth.Reason = objectData.ParseUInt8Data(ref pos);
                    auth.ChallengeData = objectData.ParseByteVectorData(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.Unknown, auth));
                    break;
                case 2:
                    if (!objectData.DataAvailable(6, (int)objectSize))
                    {
                        return false;
                    }

                    // The MAC input is the challenge message followed by the challenged fragment.
                    // Both sides must use this order or the comparison cannot match.
                    ProtocolDataCollection challengeData = new ProtocolDataCollection();
                    challengeData.AddRange(ChallengeMessage(apFunction, apControl.Uns));
                    challengeData.AddRange(AuthenticationState.ChallengedFragment(apControl.Uns));

                    auth = new DnpAuthentication();
                    auth.SequenceNumber = objectData.ParseUInt32Data(ref pos);
                    auth.UserNumber = objectData.ParseUInt16Data(ref pos);
                    auth.HmacValue = objectData.ParseByteVectorData(ref pos);
                    auth.UserRoleInfo.RtuName = rtuName;

                    // Without a key state no MAC is computed and AuthenticationValid is not
                    // assigned here.
                    if (this.AuthenticationSymmetricKeyState != null)
                    {
                        // The session key is looked up by rtu, user and function and sized from
                        // the configured key wrap algorithm. The IV combines the object's rtu id,
                        // the user, the stored key change sequence and the challenge sequence just
                        // read.
                        ByteVector mac = new ByteVector(Dnp3GroupParserBuilder.BuildMac(
                            ChallengeMacAlgorithm(apFunction, apControl.Uns), network, version,
                            this.AuthenticationSymmetricKeyState.GetSessionKey(rtuId, auth.UserNumber, apFunction, Dnp3GroupParserBuilder.KeySize(this.AuthenticationOptions.KeyWrapAlgorithm)).SessionKey(),
                            Dnp3GroupParserBuilder.BuildIv((ushort)objectId.RtuId, auth.UserNumber, AuthenticationState.KeyChangeSequence, auth.SequenceNumber),
                            challengeData.ToByteArray()));
                        auth.AuthenticationValid = auth.HmacValue.Items.Equals(mac.Items);
                    }

                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.Unknown, auth));
                    break;
                case 3:
                    // Aggressive mode request: only a sequence and a user number.
                    if (!objectData.DataAvailable(6))
                    {
                        return false;
                    }
                    auth = new DnpAuthentication();
                    auth.SequenceNumber = objectData.ParseUInt32Data(ref pos);
                    auth.UserNumber = objectData.ParseUInt16Data(ref pos);
                    auth.UserRoleInfo.RtuName = rtuName;
                    // Both are stored so that the variation 9 MAC later in the same message is
                    // checked with this user and sequence.
                    this.AuthenticationState.AggressiveUser = auth.UserNumber;
                    this.AuthenticationState.AggressiveChallengeSequence = auth.SequenceNumber;
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.Unknown, auth));
                    break;
                case 4:
                    // Session key status request: just the 2-byte user number.
                    if (!objectData.DataAvailable(2))
                    {
                        return false;
                    }
                    auth = new DnpAuthentication();
                    auth.UserNumber = objectData.ParseUInt16Data(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.Unknown, auth));
                    break;
                case 5:
                    // Key status fixed part: sequence 4, user 2, key wrap 1, key status 1, MAC
                    // algorithm 1 and challenge length 2, 11 bytes in all.
                    if (!objectData.DataAvailable(11, (int)objectSize))
                    {
                        return false;
                    }
                    auth = new DnpAuthentication();
                    auth.SequenceNumber = objectData.ParseUInt32Data(ref pos);
                    auth.UserNumber = objectData.ParseUInt16Data(ref pos);
                    auth.KeyWrapAlgorithm = (Dnp.KeyWrapAlgorithm)objectData.ParseUInt8Data(ref pos);
                    auth.KeyStatus = (Dnp.UpdateKeyStatus)objectData.ParseUInt8Data(ref pos);
                    auth.HmacAlgorithm = (Dnp.MacAlgorithm)objectData.ParseUInt8Data(ref pos);
                    ushort length = objectData.ParseUInt16Data(ref pos);
                    // The challenge is read only when it fits. If it does not, no snapshot or MAC
                    // check happens, but the point and key change sequence are still recorded.
                    if ((pos + length <= objectSize) && objectData.DataAvailable(pos + length))
                    {
                        auth.ChallengeData = objectData.ParseByteVectorData(ref pos, length);
                        // The object bytes are kept as the key status that a following variation 6
                        // compares with its unwrapped key status object.
                        AuthenticationState.SessionKeyStatus = (ProtocolDataCollection)objectData.Clone();
                        if (auth.KeyStatus == Dnp.UpdateKeyStatus.OK)
                        {
                            // With status OK a MAC trails the challenge, and its length is what
                            // remains: objectSize - (11 + length). Example: objectSize 47 and
                            // length 20 leave 16 MAC bytes. Those bytes are cut from the snapshot,
                            // so it keeps only the 31 bytes before them.
                            AuthenticationState.SessionKeyStatus.RemoveRange(pos, (int)(objectSize - (11 + length)));
                            auth.HmacValue = objectData.ParseByteVectorData(ref pos, (int)(objectSize - (11 + length)));
                            if (this.AuthenticationSymmetricKeyState != null)
                            {
                                // The MAC covers the application data saved by the last variation
                                // 6 key change, with an IV built from this object's sequence and
                                // the station's GMAC sequence.
                                ByteVector mac = new ByteVector(Dnp3GroupParserBuilder.BuildMac(
                                    auth.HmacAlgorithm, network, version, 
                                    this.AuthenticationSymmetricKeyState.GetSessionKey(rtuId, auth.UserNumber, apFunction, Dnp3GroupParserBuilder.KeySize(AuthenticationOptions.KeyWrapAlgorithm)).SessionKey(),
                                    Dnp3GroupParserBuilder.BuildIv((ushort)objectId.RtuId, auth.UserNumber, auth.SequenceNumber, AuthenticationState.GmacSequence(StationType)),
                                    AuthenticationState.SessionKeyChange.ToByteArray()));
                                auth.AuthenticationValid = auth.HmacValue.Items.Equals(mac.Items);
                            }
                        }
                    }
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.Unknown, auth));
                    // Stored whether or not the MAC matched. It feeds the IVs of later variation 2
                    // and 9 checks.
                    this.AuthenticationState.KeyChangeSequence = auth.SequenceNumber;
                    break;
                case 6:
                    // Key change: sequence and user (6 bytes), followed by the wrapped key data.
                    if (!objectData.DataAvailable(6, (int)objectSize))
                    {
                        return false;
                    }
                    auth = new DnpAuthentication();
                    auth.SequenceNumber = objectData.ParseUInt32Data(ref pos);
                    auth.UserNumber = objectData.ParseUInt16Data(ref pos);
                    AseTypeData sessionKeyStatusType = new AseTypeData(objectData.ParseByteVectorData(ref pos));
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.Unknown, auth));
                    if (this.AuthenticationSymmetricKeyState != null)
                    {
                        // The wrapped data is opened with the update key stored for this rtu and
                        // user. With no such key, nothing is unwrapped and AuthenticationValid is
                        // not assigned.
                        Dnp3UpdateKey updateKey = this.AuthenticationSymmetricKeyState.GetUpdateKey(rtuId, auth.UserNumber);
                        if (updateKey != null)
                        {
                            // A null unwrap result marks the change invalid and skips everything
                            // below.
                            AesKeyWrap aesKeyWrap = new AesKeyWrap(updateKey.DecryptUpdateKey());
                            byte[] symmetricKeys = aesKeyWrap.KeyUnwrap(((ByteVector)sessionKeyStatusType).Items.ToArray());
                            auth.AuthenticationValid = symmetricKeys != null;
                            if (auth.AuthenticationValid)
                            {
                                ProtocolDataCollection pairKeyData = new ProtocolDataCollection();
                                pairKeyData.BuildByteArrayData(symmetricKeys);
                                int keyPosition = 0;
                                // Unwrapped layout: a 16-bit key length, then the control key and
                                // the monitor key of that length each, then the key status object.
                                // Example: length 16 puts the keys at bytes 2 to 17 and 18 to 33,
                                // with the status from byte 34 on.
                                int keylength = pairKeyData.ParseUInt16Data(ref keyPosition);
                                auth.ControlSessionKey = pairKeyData.ParseByteVectorData(ref keyPosition, keylength);
                                auth.MonitorSessionKey = pairKeyData.ParseByteVectorData(ref keyPosition, keylength);
                                auth.KeyStatusObject = pairKeyData.ParseByteVectorData(ref keyPosition);
                                // The whole application data is saved so the next variation 5 can
                                // MAC over this key change message.
                                this.AuthenticationState.SessionKeyChange = (ProtocolDataCollection)applicationData.Clone();

                                uint peerUserNumber = auth.UserNumber;
                                // Validity restarts at false. It becomes true only if a key state
                                // exists for this rtu and user and the key status bytes then
                                // match.
                                auth.AuthenticationValid = false;
                                Dnp3KeyState keyState = this.AuthenticationSymmetricKeyState.GetKeyState(rtuId, peerUserNumber);
                                if (keyState != null)
                                {
                                    auth.AuthenticationValid = true;
                                    keyState.ControlSessionKey = new Dnp3SessionKey(auth.ControlSessionKey.Items.ToArray());
                                    keyState.MonitorSessionKey = new Dnp3SessionKey(auth.MonitorSessionKey.Items.ToArray());

                                    // Compares byte by byte with the snapshot from variation 5. A
                                    // shorter status object or any differing byte makes the change
                                    // invalid; bytes beyond the snapshot's length are not
                                    // compared.
                                    for (int idx = 0; idx < this.AuthenticationState.SessionKeyStatus.Count; idx++)
                                    {
                                        if (idx >= auth.KeyStatusObject.Items.Count)
                                        {
                                            auth.AuthenticationValid = false;
                                            break;
                                        }
                                        if (this.AuthenticationState.SessionKeyStatus[idx].RawData != auth.KeyStatusObject.Items[idx])
                                        {
                                            auth.AuthenticationValid = false;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    break;
                case 7:
                    // Error object: sequence 4, user 2, association 2, reason 1 and a six-byte
                    // time make 15 fixed bytes, followed by an RTU name.
                    if (!objectData.DataAvailable(15, (int)objectSize))
                    {
                        return false;
                    }
                    auth = new DnpAuthentication();
                    auth.SequenceNumber = objectData.ParseUInt32Data(ref pos);
                    auth.UserNumber = objectData.ParseUInt16Data(ref pos);
                    auth.AssociationId = objectData.ParseUInt16Data(ref pos);
                    auth.Reason = objectData.ParseUInt8Data(ref pos);
                    DateTime eTimeOfOccurrence = objectData.ParseDateTimeData(ref pos);
                    string eRtuName = objectData.ParseStringData(ref pos);
                    AsePointData asePoint = new AsePointData(objectId, PointType.Unknown, auth);
                    // The point's data is replaced by the RTU name from the message, and its
                    // timestamp by the error time.
                    asePoint.PointData.Data = new AseTypeData(eRtuName);
                    asePoint.PointData.Timestamp = new VelroNex(eTimeOfOccurrence);
                    apObject.PointDataVector.Add(asePoint);
                    break;
                case 8:
                    // Certificate object: key change method, certificate type, then the
                    // certificate.
                    if (!objectData.DataAvailable((int)objectSize))
                    {
                        return false;
                    }
                    auth = new DnpAuthentication();
                    auth.KeyChangeMethod = (Dnp.KeyChangeMethod)objectData.ParseUInt8Data(ref pos);
                    auth.UserRoleInfo.CertificateType = (Dnp.CertificateType)objectData.ParseUInt8Data(ref pos);
                    auth.UserRoleInfo.Certificate = objectData.ParseByteVectorData(ref pos);
                    auth.UserRoleInfo.RtuName = rtuName;
                    // Only a Secondary station verifies the certificate, and only for the
                    // asymmetric methods listed, against the CA public key; there, other methods
                    // leave it false. On other station types AuthenticationValid is not assigned.
                    if (this.StationType == Protocols.Iec.StationType.Secondary)
                    {
                        auth.AuthenticationValid = false;
                        switch (auth.KeyChangeMethod)
                        {
                            case Dnp.KeyChangeMethod.Asym_67:
                            case Dnp.KeyChangeMethod.Asym_68:
                            case Dnp.KeyChangeMethod.Asym_69:
                            case Dnp.KeyChangeMethod.Asym_71:
                            case Dnp.KeyChangeMethod.Asym_70:
                                using (CngKey caPublicKey = Dnp3GroupParserBuilder.OpenCAKey(this.AuthenticationAsymmetricKeys, this.AuthenticationOptions.KeyStorageProvider, false))
                                {
                                    auth.AuthenticationValid = Dnp3GroupParserBuilder.VerifyCertificate(auth.UserRoleInfo.CertificateType, auth.UserRoleInfo.Certificate, caPublicKey);
                                }
                                break;
                        }
                    }
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.Unknown, auth));
                    break;
                case 9:
                    if (!objectData.DataAvailable((int)objectSize))
                    {
                        return false;
                    }

                    // The aggressive MAC covers the challenge message plus the application data,
                    // minus this MAC object itself, which is the last objectSize bytes.
                    ProtocolDataCollection aggData = new ProtocolDataCollection();
                    aggData.AddRange(ChallengeMessage(apFunction, apControl.Uns));
                    aggData.AddRange(applicationData);
                    // Example: a 20-byte challenge message and 60 bytes of data ending in a
                    // 16-byte MAC object make 80 bytes, and bytes 64 to 79 are removed.
                    aggData.RemoveRange((int)(aggData.Count - objectSize), (int)objectSize);

                    auth = new DnpAuthentication();
                    auth.HmacValue = objectData.ParseByteVectorData(ref pos);
                    if (this.AuthenticationSymmetricKeyState != null)
                    {
                        // The user and the challenge sequence come from the variation 3 request
                        // parsed earlier in the same message.
                        ByteVector mac = new ByteVector(Dnp3GroupParserBuilder.BuildMac(
                            ChallengeMacAlgorithm(apFunction, apControl.Uns), network, version,
                            this.AuthenticationSymmetricKeyState.GetSessionKey(rtuId, AuthenticationState.AggressiveUser, apFunction, Dnp3GroupParserBuilder.KeySize(AuthenticationOptions.KeyWrapAlgorithm)).SessionKey(),
                            Dnp3GroupParserBuilder.BuildIv((ushort)objectId.RtuId, AuthenticationState.AggressiveUser, AuthenticationState.KeyChangeSequence, AuthenticationState.AggressiveChallengeSequence),
                            aggData.ToByteArray()));
                        auth.AuthenticationValid = auth.HmacValue.Items.Equals(mac.Items);
                    }

                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.Unknown, auth));
                    break;
                case 10:
                    // User status change fixed part: method 1, operation 1, sequence 4, role 2,
                    // expiry 2 and three 16-bit lengths, 16 bytes in all.
                    if (!objectData.DataAvailable(16, (int)objectSize))
                    {
                        return false;
                    }
                    auth = new DnpAuthentication();
                    auth.KeyChangeMethod = (Dnp.KeyChangeMethod)objectData.ParseUInt8Data(ref pos);
                    auth.UserRoleInfo.Operation = (Dnp.UserStatusOperation)objectData.ParseUInt8Data(ref pos);
                    auth.SequenceNumber = objectData.ParseUInt32Data(ref pos);
                    // Only one role id is kept: the list is cleared and the single role from the
                    // message added.
                    auth.UserRoleInfo.RoleIds.Clear();
                    auth.UserRoleInfo.RoleIds.Add((Dnp.UserRole)objectData.ParseUInt16Data(ref pos));
                    auth.UserRoleInfo.Expiry = objectData.ParseUInt16Data(ref pos);
                    auth.UserRoleInfo.RtuName = rtuName;
                    ushort nameLength = objectData.ParseUInt16Data(ref pos);
                    ushort publicKeyLength = objectData.ParseUInt16Data(ref pos);
                    ushort certificateLength = objectData.ParseUInt16Data(ref pos);
                    // Each variable field is read only if it ends within objectSize, checked in
                    // the order name, public key, certificate.
                    if (pos + nameLength <= objectSize)
                    {
                        auth.UserRoleInfo.Name = objectData.ParseByteVectorData(ref pos, nameLength);
                    }
                    if (pos + publicKeyLength <= objectSize)
                    {
                        auth.UserRoleInfo.PublicKey = objectData.ParseByteVectorData(ref pos, publicKeyLength);
                    }
                    if (pos + certificateLength <= objectSize)
                    {
                        auth.UserRoleInfo.Certificate = objectData.ParseByteVectorData(ref pos, certificateLength);
                    }
                    // The data to check is rebuilt from the decoded fields rather than copied from
                    // the message: operation, sequence, role, expiry and name length, followed by
                    // method-specific parts.
                    ProtocolDataCollection signedMessage = new ProtocolDataCollection();
                    signedMessage.BuildUInt8Data((byte)auth.UserRoleInfo.Operation);
                    signedMessage.BuildUInt32Data(auth.SequenceNumber);
                    signedMessage.BuildUInt16Data((ushort)auth.UserRoleInfo.RoleIds.First());
                    signedMessage.BuildUInt16Data(auth.UserRoleInfo.Expiry);
                    signedMessage.BuildUInt16Data(nameLength);
                    switch (auth.KeyChangeMethod)
                    {
                        case Dnp.KeyChangeMethod.Sym_3:
                        case Dnp.KeyChangeMethod.Sym_5:
                        case Dnp.KeyChangeMethod.Sym_4:
                            // Symmetric methods append only the name, and the certificate field
                            // then holds the MAC to compare.
                            signedMessage.BuildByteVectorData(auth.UserRoleInfo.Name);
                            if (this.AuthenticationSymmetricKeyState != null)
                            {
                                // Without the authority's key (rtu 0, user 0) the change cannot be
                                // checked, and is refused.
                                Dnp3UpdateKey authorityKey = this.AuthenticationSymmetricKeyState.GetUpdateKey(0, 0);
                                if (authorityKey == null)
                                {
                                    auth.AuthenticationValid = false;
                                    // This break leaves the key-change switch, so the point is
                                    // still added below with AuthenticationValid false.
                                    break;
                                }
                                // The IV source address is 0 when a user is added, and the
                                // configured user number for other operations.
                                ushort sourceAddress = (ushort)(auth.UserRoleInfo.Operation == Dnp.UserStatusOperation.Add ? 0 : this.AuthenticationOptions.User);
                                // The version is fixed to V5 here rather than taken from the
                                // message, and the key is the decrypted authority update key.
                                ByteVector mac = new ByteVector(Dnp3GroupParserBuilder.BuildMac(
                                    Dnp3GroupParserBuilder.MacKeyChangeMethod(auth.KeyChangeMethod), network, Dnp.AuthenticationVersion.V5,
                                    authorityKey.DecryptUpdateKey(), 
                                    Dnp3GroupParserBuilder.BuildIv((ushort)objectId.RtuId, sourceAddress, auth.SequenceNumber, 0),
                                    signedMessage.ToByteArray()));
                                auth.AuthenticationValid = auth.UserRoleInfo.Certificate.Items.Equals(mac.Items);
                            }
                            break;
                        case Dnp.KeyChangeMethod.Asym_67:
                        case Dnp.KeyChangeMethod.Asym_68:
                        case Dnp.KeyChangeMethod.Asym_69:
                        case Dnp.KeyChangeMethod.Asym_71:
                        case Dnp.KeyChangeMethod.Asym_70:
                            // Asymmetric methods also cover the public key length, name and public
                            // key, and the certificate field holds the signature.
                            signedMessage.BuildUInt16Data(publicKeyLength);
                            signedMessage.BuildByteVectorData(auth.UserRoleInfo.Name);
                            signedMessage.BuildByteVectorData(auth.UserRoleInfo.PublicKey);
                            try 
                            {
                                // If the CA key cannot be opened (null), AuthenticationValid is
                                // not assigned.
                                using (CngKey caPrivateKey = Dnp3GroupParserBuilder.OpenCAKey(this.AuthenticationAsymmetricKeys, this.AuthenticationOptions.KeyStorageProvider, false))
                                {
                                    if (caPrivateKey != null)
                                    {
                                        auth.AuthenticationValid = Dnp3GroupParserBuilder.VerifySignature(Dnp3GroupParserBuilder.KeyChangeAlgorithm(auth.KeyChangeMethod),
                                            caPrivateKey, signedMessage.ToByteArray(), auth.UserRoleInfo.Certificate.Items.ToArray());
                                    }
                                }
                            }
                            catch (Exception exception)
                            {
                                // Failures are reported in a warning dialog naming the variation,
                                // and parsing continues with the point added.
                                System.Windows.Forms.MessageBox.Show((Dnp.APObj120Var)apObject.Variation + " " + exception.Message, exception.GetType().ToString(), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                            }
                            break;
                        default:
                            break;
                    }

                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.Unknown, auth));
                    break;
                case 11:
                    // Update key change request: method 1, name length 2 and challenge length 2
                    // make 5 fixed bytes, then the user name and the master's challenge.
                    if (!objectData.DataAvailable(5, (int)objectSize))
                    {
                        return false;
                    }
                    auth = new DnpAuthentication();
                    auth.KeyChangeMethod = (Dnp.KeyChangeMethod)objectData.ParseUInt8Data(ref pos);
                    ushort existingNameLength = objectData.ParseUInt16Data(ref pos);
                    ushort challengeLength = objectData.ParseUInt16Data(ref pos);
                    if (pos + existingNameLength <= objectSize)
                    {
                        auth.UserRoleInfo.Name = objectData.ParseByteVectorData(ref pos, existingNameLength);
                    }
                    if (pos + challengeLength <= objectSize)
                    {
                        auth.ChallengeData = objectData.ParseByteVectorData(ref pos, challengeLength);
                    }
                    auth.UserRoleInfo.RtuName = rtuName;
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.Unknown, auth));
                    // Saved for variations 13 to 15. The method selects the decryption path, and
                    // the name and challenge are checked inside the decrypted key and included in
                    // the signed and MAC'd data.
                    this.AuthenticationState.KeyChangeMethod = auth.KeyChangeMethod;
                    this.AuthenticationState.UserName = auth.UserRoleInfo.Name;
                    this.AuthenticationState.MasterChallengeData = auth.ChallengeData;
                    break;
                case 12:
                    // Update key change reply: sequence 4, user 2 and challenge length 2 make 8
                    // fixed bytes, then the outstation's challenge.
                    if (!objectData.DataAvailable(8, (int)objectSize))
                    {
                        return false;
                    }
                    auth = new DnpAuthentication();
                    auth.SequenceNumber = objectData.ParseUInt32Data(ref pos);
                    auth.UserNumber = objectData.ParseUInt16Data(ref pos);
                    ushort challengeLength2 = objectData.ParseUInt16Data(ref pos);
                    if (pos + challengeLength2 <= objectSize)
                    {
                        auth.ChallengeData = objectData.ParseByteVectorData(ref pos, challengeLength2);
                    }
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.Unknown, auth));
                    // These become the key change sequence, user number and outstation challenge
                    // used by variations 13 to 15.
                    this.AuthenticationState.KeyChangeSequence = auth.SequenceNumber;
                    this.AuthenticationState.UserNumber = auth.UserNumber;
                    this.AuthenticationState.OutstationChallengeData = auth.ChallengeData;
                    break;
                case 13:
                    // Update key change: sequence, user and encrypted data length (8 bytes), then
                    // the encrypted update key.
                    if (!objectData.DataAvailable(8, (int)objectSize))
                    {
                        return false;
                    }
                    auth = new DnpAuthentication();
                    auth.SequenceNumber = objectData.ParseUInt32Data(ref pos);
                    auth.UserNumber = objectData.ParseUInt16Data(ref pos);
                    ushort encryptedDataSize = objectData.ParseUInt16Data(ref pos);
                    if (pos + encryptedDataSize <= objectSize)
                    {
                        // Kept on the state because the variation 14 signature covers these
                        // encrypted bytes.
                        AuthenticationState.EncryptedUpdateKey = objectData.ParseByteVectorData(ref pos, encryptedDataSize);
                        bool hybrid = false;
                        byte[] updateKeyData = null;
                        switch (AuthenticationState.KeyChangeMethod)
                        {
                            case Dnp.KeyChangeMethod.Sym_3:
                            case Dnp.KeyChangeMethod.Sym_5:
                            case Dnp.KeyChangeMethod.Sym_4:
                                // Symmetric methods unwrap with the authority key stored under rtu
                                // 0, user 0. With no such key the data stays null and the change
                                // is invalid.
                                Dnp3UpdateKey authorityKey = AuthenticationSymmetricKeyState.GetUpdateKey(0, 0);
                                if (authorityKey != null)
                                {
                                    AesKeyWrap transportEncrypt = new AesKeyWrap(authorityKey.DecryptUpdateKey());
                                    updateKeyData = transportEncrypt.KeyUnwrap(AuthenticationState.EncryptedUpdateKey.Items.ToArray());
                                }
                                break;
                            case Dnp.KeyChangeMethod.Asym_67:
                            case Dnp.KeyChangeMethod.Asym_68:
                            case Dnp.KeyChangeMethod.Asym_69:
                            case Dnp.KeyChangeMethod.Asym_71:
                            case Dnp.KeyChangeMethod.Asym_70:
                                try
                                {
                                    // Asymmetric methods decrypt with the outstation's RSA private
                                    // key found by rtuName. When none is found nothing is
                                    // decrypted and the change is invalid.
                                    using (CngKey privateKey = Dnp3GroupParserBuilder.OpenRtuKey(
                                        this.AuthenticationAsymmetricKeys,
                                        this.AuthenticationOptions.KeyStorageProvider, rtuName, true))
                                    {
                                        hybrid = privateKey == null;
                                        if (!hybrid)
                                        {   
                                            RSACng rsa = new RSACng(privateKey);
                                            // The hash algorithm for decryption is taken from the
                                            // key change method saved by variation 11.
                                            rsa.EncryptionHashAlgorithm = Dnp3GroupParserBuilder.KeyChangeAlgorithm(AuthenticationState.KeyChangeMethod);
                                            updateKeyData = rsa.DecryptValue(AuthenticationState.EncryptedUpdateKey.Items.ToArray());
                                        }
                                    }
                                }
                                catch (Exception exception)
                                {
                                    System.Windows.Forms.MessageBox.Show(exception.Message, "Exception", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                                }
                                break;
                            default:
                                break;
                        }
                        // Any pending update key is dropped before the new one is checked, so a
                        // failed variation 13 leaves none for variations 14 and 15.
                        AuthenticationState.UpdateKey = null;
                        auth.AuthenticationValid = updateKeyData != null;
                        if (auth.AuthenticationValid)
                        {
                            ProtocolDataCollection updateKeyBlob = new ProtocolDataCollection();
                            updateKeyBlob.BuildByteArrayData(updateKeyData);
                            int blobPosition = 0;
                            // Decrypted layout: the user name (as long as the name from variation
                            // 11), the update key of KeySize/8 bytes, then a challenge of
                            // ChallengeSize bytes. Example: a 4-byte name and a 16-byte key put
                            // the challenge at byte 20.
                            ByteVector userNameBytes = updateKeyBlob.ParseByteVectorData(ref blobPosition, AuthenticationState.UserName.Items.Count);
                            ByteVector updateKeyBytes = updateKeyBlob.ParseByteVectorData(ref blobPosition, (int)Dnp3GroupParserBuilder.KeySize(this.AuthenticationOptions.KeyWrapAlgorithm)/8);
                            ByteVector challengeDataBytes = updateKeyBlob.ParseByteVectorData(ref blobPosition, Dnp3GroupParserBuilder.ChallengeSize(AuthenticationState.KeyChangeMethod));
                            // The name and the outstation challenge inside must equal those saved
                            // from variations 11 and 12.
                            auth.AuthenticationValid = AuthenticationState.UserName.Equals(userNameBytes) && AuthenticationState.OutstationChallengeData.Equals(challengeDataBytes);
                            if (auth.AuthenticationValid)
                            {
                                AuthenticationState.UserNumber = auth.UserNumber;
                                // Held only as pending. It is stored in the key state after
                                // variation 14 or 15 verifies it.
                                AuthenticationState.UpdateKey = new Dnp3UpdateKey(rtuName, rtuId, (uint)AuthenticationState.UserNumber, updateKeyBytes.Items.ToArray());
                            }
                        }
                    }
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.Unknown, auth));
                    break;
                case 14:
                    if (!objectData.DataAvailable((int)objectSize))
                    {
                        return false;
                    }
                    auth = new DnpAuthentication();
                    // The whole object is the signature.
                    auth.HmacValue = objectData.ParseByteVectorData(ref pos);
                    byte[] signature = auth.HmacValue.Items.ToArray();
                    ProtocolDataCollection signedData = new ProtocolDataCollection();
                    // Signed data rebuilt from state in this order: rtu name, master challenge,
                    // outstation challenge, key change sequence, user number and encrypted update
                    // key.
                    signedData.BuildStringData(rtuName);
                    signedData.BuildByteVectorData(AuthenticationState.MasterChallengeData);
                    signedData.BuildByteVectorData(AuthenticationState.OutstationChallengeData);
                    signedData.BuildUInt32Data(AuthenticationState.KeyChangeSequence);
                    signedData.BuildUInt16Data(AuthenticationState.UserNumber);
                    signedData.BuildByteVectorData(AuthenticationState.EncryptedUpdateKey);
                    // Without a pending update key from variation 13 nothing is verified and
                    // AuthenticationValid is not assigned.
                    if (AuthenticationState.UpdateKey != null)
                    {
                        auth.AuthenticationValid = false;
                        try
                        {
                            // The user's public key is found by rtu name and by the UTF-8 text of
                            // the user name from variation 11.
                            using (CngKey clientPublicKey = Dnp3GroupParserBuilder.OpenUserKey(this.AuthenticationAsymmetricKeys,
                                this.AuthenticationOptions.KeyStorageProvider, rtuName,
                                        System.Text.Encoding.UTF8.GetString(AuthenticationState.UserName.Items.ToArray()), false))
                            {
                                if (clientPublicKey != null)
                                {
                                    auth.AuthenticationValid = Dnp3GroupParserBuilder.VerifySignature(Dnp3GroupParserBuilder.KeyChangeAlgorithm(AuthenticationState.KeyChangeMethod),
                                        clientPublicKey, signedData.ToByteArray(), signature);
                                }
                            }
                        }
                        catch (Exception exception)
                        {
                            System.Windows.Forms.MessageBox.Show(exception.Message, "Exception", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                        }

                        if (auth.AuthenticationValid)
                        {
                            // A verified signature commits the pending update key to the key
                            // state, sized by the key wrap algorithm.
                            AuthenticationSymmetricKeyState.SetUpdateKey(AuthenticationState.UpdateKey, Dnp3GroupParserBuilder.KeySize(AuthenticationOptions.KeyWrapAlgorithm));
                        }
                    }
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.Unknown, auth));
                    break;
                case 15:
                    if (!objectData.DataAvailable((int)objectSize))
                    {
                        return false;
                    }
                    auth = new DnpAuthentication();
                    auth.HmacValue = objectData.ParseByteVectorData(ref pos);
                    ProtocolDataCollection signedReply = new ProtocolDataCollection();
                    // Field order depends on direction. Master-to-outstation data starts with the
                    // rtu name and the master challenge; the other direction starts with the user
                    // name and the outstation challenge.
                    if (direction == MessageDirection.MasterSlave)
                    {
                        signedReply.BuildStringData(rtuName);
                        signedReply.BuildByteVectorData(AuthenticationState.MasterChallengeData);
                        signedReply.BuildByteVectorData(AuthenticationState.OutstationChallengeData);
                    }
                    else
                    {
                        signedReply.BuildByteVectorData(AuthenticationState.UserName);
                        signedReply.BuildByteVectorData(AuthenticationState.OutstationChallengeData);
                        signedReply.BuildByteVectorData(AuthenticationState.MasterChallengeData);
                    }
                    signedReply.BuildUInt32Data(AuthenticationState.KeyChangeSequence);
                    signedReply.BuildUInt16Data(AuthenticationState.UserNumber);

                    // Without a pending update key no MAC is computed and AuthenticationValid is
                    // not assigned.
                    if (AuthenticationState.UpdateKey != null)
                    {
                        // Keyed by the pending update key itself. The IV uses the key change
                        // sequence, the user and the station's GMAC sequence.
                        ByteVector mac = new ByteVector(
                            Dnp3GroupParserBuilder.BuildMac(Dnp3GroupParserBuilder.MacKeyChangeMethod(AuthenticationState.KeyChangeMethod), network, Dnp.AuthenticationVersion.V5,
                            AuthenticationState.UpdateKey.DecryptUpdateKey(),
                                Dnp3GroupParserBuilder.BuildIv((ushort)objectId.RtuId, AuthenticationState.UserNumber, AuthenticationState.KeyChangeSequence, AuthenticationState.GmacSequence(StationType)),
                                signedReply.ToByteArray()));
                        auth.AuthenticationValid = auth.HmacValue.Items.Equals(mac.Items);
                        if (auth.AuthenticationValid)
                        {
                            // A matching MAC commits the pending update key, as in variation 14.
                            AuthenticationSymmetricKeyState.SetUpdateKey(AuthenticationState.UpdateKey, Dnp3GroupParserBuilder.KeySize(AuthenticationOptions.KeyWrapAlgorithm));
                        }
                    }
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.Unknown, auth));
                    break;
            }
            return true;
        }

        /// <summary>
        /// Security statistic, 7 bytes in all: the first three bytes are read as one value passed
        /// as associationId, followed by a signed 32-bit count.
        /// </summary>
        private bool ParseApplicationGroup121(ProtocolDataCollection objectData, DnpAPObject apObject, AseObjectId objectId)
        {
            int pos = 0;
            ulong associationId;
            int statistic;
            switch (apObject.Variation)
            {
                case 1:
                    if (!objectData.DataAvailable(7))
                    {
                        return false;
                    }
                    associationId = (ulong)objectData.ParseData(ref pos, 3);
                    statistic = objectData.ParseInt32IntData(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.Statistic, statistic, associationId));
                    break;
            }
            return true;
        }

        /// <summary>
        /// Security statistic events: the variation 1 layout, and variation 2 with six bytes of
        /// time after it (13 bytes).
        /// </summary>
        private bool ParseApplicationGroup122(ProtocolDataCollection objectData, DnpAPObject apObject, AseObjectId objectId)
        {
            int pos = 0;
            ulong associationId;
            int statistic;
            switch (apObject.Variation)
            {
                case 1:
                    if (!objectData.DataAvailable(7))
                    {
                        return false;
                    }
                    associationId = (ulong)objectData.ParseData(ref pos, 3);
                    statistic = objectData.ParseInt32IntData(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.Statistic, statistic, associationId));
                    break;
                case 2:
                    if (!objectData.DataAvailable(13))
                    {
                        return false;
                    }
                    associationId = (ulong)objectData.ParseData(ref pos, 3);
                    statistic = objectData.ParseInt32IntData(ref pos);
                    DateTime timeStamp = objectData.ParseDateTimeData(ref pos);
                    apObject.PointDataVector.Add(new AsePointData(objectId, PointType.Statistic, statistic, associationId, timeStamp));
                    break;
            }
            return true;
        }

        /// <summary>
        /// Returns the stored challenge that a reply or aggressive-mode MAC is checked against. The
        /// result depends on StationType and uns, and uns is passed on to the state to select the
        /// stored challenge.
        /// </summary>
        private ProtocolDataCollection ChallengeMessage(Dnp.APFunction apFunction, bool uns)
        {
            switch (apFunction)
            {
                case Dnp.APFunction.AuthenticationRequest:
                case Dnp.APFunction.AuthenticationRequestNA:
                    {
                        // A reply the outstation receives is checked against the challenge it
                        // sent; the master reading back its own reply uses the one it received.
                        if (this.StationType == StationType.Secondary)
                        {
                            return this.AuthenticationState.SentChallengeMessage(uns);
                        }
                        else
                        {
                            return this.AuthenticationState.ReceiveChallengeMessage(uns);
                        }
                    }
                default:
                    {
                        if (this.StationType == StationType.Secondary)
                        {
                            return this.AuthenticationState.SentChallengeMessage(uns);
                        }
                        else
                        {
                            return this.AuthenticationState.ReceiveChallengeMessage(uns);
                        }
                    }
            }
        }

        /// <summary>
        /// Picks the MAC algorithm for reply and aggressive-mode checks: the configured HMAC
        /// algorithm on a Secondary station, otherwise the algorithm the state recorded for uns.
        /// </summary>
        private Dnp.MacAlgorithm ChallengeMacAlgorithm(Dnp.APFunction apFunction, bool uns)
        {
            switch (apFunction)
            {
                case Dnp.APFunction.AuthenticationRequest:
                case Dnp.APFunction.AuthenticationRequestNA:
                    {
                        // As in ChallengeMessage: the algorithm of the challenge the outstation
                        // sent, or for the master the one named in the challenge it received.
                        if (this.StationType == StationType.Secondary)
                        {
                            return this.AuthenticationOptions.HmacAlgorithm;
                        }
                        else
                        {
                            return this.AuthenticationState.ChallengeMacAlgorithm(uns);
                        }
                    }
                default:
                    {
                        if (this.StationType == StationType.Secondary)
                        {
                            return this.AuthenticationOptions.HmacAlgorithm;
                        }
                        else
                        {
                            return this.AuthenticationState.ChallengeMacAlgorithm(uns);
                        }
                    }
            }
        }
    }

}
