/*
 * Turns DNP3 application-layer objects into bytes in a ProtocolDataCollection, one point at a
 * time. BuildApplicationObject picks a builder for each group from the object's GroupType. That
 * builder picks a wire layout from the Variation, checks room against maxSize, and appends the
 * encoded fields. Static helpers count the points in an object header, widen its qualifier so
 * ranges and indexes fit, size the range field, and choose the next parse state. Two pieces of
 * state link objects to each other: a group 51 object sets CommonTime, which the relative-time
 * events of groups 2 and 4 subtract from. The group 120 secure-authentication variations read and
 * update the shared authentication state, options and key stores, so challenge, key-change and
 * confirmation objects must be built in protocol order against the same state.
 */
using BaseData;
using BaseData.Dnp;
using BaseData.Messages;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Protocols.Iec;

namespace Protocols.Dnp3
{
  /// <summary>
  /// Holds the settings and state that link objects to one another: the UTC flag for fallback
  /// times, the CTO reference time, the authentication state and keys, and a random source. A
  /// single instance should therefore encode all objects of one exchange.
  /// </summary>
  public class Dnp3GroupBuilder
  {
    /// <summary>
    /// Set only by the second constructor; with the first constructor it keeps the enum's default
    /// value. It is passed to AuthenticationState.GmacSequence when the IVs for group 120
    /// variations 5 and 15 are built, so a wrong station type changes those MACs.
    /// </summary>
    private StationType StationType { get; set; }
    /// <summary>
    /// Passed to VelroNex whenever a point lacks a valid timestamp and a time must still be
    /// written. It is read at build time, so changing it affects every object built afterwards.
    /// </summary>
    public bool BuildUtcDateTime { get; set; }
    /// <summary>
    /// Carries data between group 120 variations: received challenge messages, the challenged
    /// fragment, sequence numbers, both challenges, the user number and the encrypted update key.
    /// It is read and written by reference, so every holder of this instance sees the changes.
    /// </summary>
    public Dnp3SecureAuthenticationState AuthenticationState { get; set; }
    /// <summary>
    /// Holds the key-wrap, HMAC and key-storage choices plus one-shot Test... flags. Each builder
    /// that acts on a flag clears it, so a flag corrupts a single object and later objects are
    /// normal again.
    /// </summary>
    public DnpSecureAuthenticationOptions AuthenticationOptions { get; set; }   
    /// <summary>
    /// Session keys and update keys looked up by outstation id and user number. Variation 6
    /// replaces the stored session keys and variation 13 stores a new update key, so building those
    /// objects changes the keys later MACs use.
    /// </summary>
    public Dnp3KeyStates AuthenticationSymmetricKeyState { get; set; }
    /// <summary>
    /// Source of the CA, user and outstation keys. These are opened through Dnp3GroupParserBuilder
    /// for the certificate, signature and RSA steps of group 120.
    /// </summary>
    public Dnp3AsymmetricKeys AuthenticationAsymmetricKeys { get; set; }
    /// <summary>
    /// Reference time for the 16-bit relative event times. Only BuildApplicationGroup51 sets it,
    /// and until then it holds the default DateTime.
    /// </summary>
    private DateTime CommonTime { get; set; }
    /// <summary>
    /// Cryptographic random source for ChallengeData. It is created once per builder and reused for
    /// every challenge.
    /// </summary>
    private RandomNumberGenerator RNG { get; set; }

    /// <summary>
    /// Starts with empty, private authentication state and keys. This suits objects that do not
    /// need state shared with other components.
    /// </summary>
    public Dnp3GroupBuilder(bool buildUtcDateTime)
    {
      BuildUtcDateTime = buildUtcDateTime;
      AuthenticationState = new Dnp3SecureAuthenticationState();
      AuthenticationOptions = new DnpSecureAuthenticationOptions();
      AuthenticationSymmetricKeyState = new Dnp3KeyStates();
      AuthenticationAsymmetricKeys = new Dnp3AsymmetricKeys();
      RNG = new RNGCryptoServiceProvider();
    }

    /// <summary>
    /// Runs the first constructor for the flag and the RNG, then swaps the fresh objects for the
    /// caller's. The builder then shares authentication state and keys by reference with whoever
    /// passed them in.
    /// </summary>
    public Dnp3GroupBuilder(bool buildUtcDateTime, StationType stationType, Dnp3SecureAuthenticationState authenticationState,
      DnpSecureAuthenticationOptions authenticationOptions, Dnp3KeyStates authenticationKeyState, Dnp3AsymmetricKeys authenticationAsymmetricKeys)
        : this(buildUtcDateTime)
    {
      StationType = stationType;
      AuthenticationState = authenticationState;
      AuthenticationOptions = authenticationOptions;
      AuthenticationSymmetricKeyState = authenticationKeyState;
      AuthenticationAsymmetricKeys = authenticationAsymmetricKeys;
    }

    /// <summary>
    /// Appends the point at objectIdx and returns false when objectIdx is out of range or when the
    /// chosen builder finds too little room. In every builder a false return happens before that
    /// case writes anything. It returns true after a write, and also for groups or variations with
    /// no case here, when nothing is appended. For groups 1, 3, 10 and 80, objectIdx comes back on
    /// the last point packed into the byte. The parameters after maxSize are used only by group
    /// 120.
    /// </summary>
    public bool BuildApplicationObject(ProtocolDataCollection objectData, DnpAPObject apObject, ref int objectIdx,
      int maxSize, ProtocolDataCollection applicationData, MessageDirection direction, string rtuName, ushort rtuId, ushort sourceAddress,
      bool network, AuthenticationVersion version, APControl apControl, APFunction apFunction)
    {
      // Checks the index once here; the group builders then index PointDataVector at objectIdx
      // without checking again.
      if (objectIdx < 0 || objectIdx >= apObject.PointDataVector.Count)
      {
        return false;
      }

      bool ret = true;
      // An unlisted group type leaves ret at true with no bytes written, so the caller cannot tell
      // it apart from a success.
      switch (apObject.GroupType)
      {
        case APObjectType.DeviceAttribute: ret = BuildApplicationGroup0(objectData, apObject, objectIdx, maxSize); break;
        // Groups 1, 3, 10 and 80 get objectIdx by ref because their packed variations use several
        // points per byte and move the index forward.
        case APObjectType.Binary: ret = BuildApplicationGroup1(objectData, apObject, ref objectIdx, maxSize); break;
        case APObjectType.BinaryException: ret = BuildApplicationGroup2(objectData, apObject, objectIdx, maxSize); break;
        case APObjectType.Binary2: ret = BuildApplicationGroup3(objectData, apObject, ref objectIdx, maxSize); break;
        case APObjectType.BinaryException2: ret = BuildApplicationGroup4(objectData, apObject, objectIdx, maxSize); break;
        case APObjectType.BinaryOutputStatus: ret = BuildApplicationGroup10(objectData, apObject, ref objectIdx, maxSize); break;
        case APObjectType.BinaryOutputEvent: ret = BuildApplicationGroup11(objectData, apObject, objectIdx, maxSize); break;
        case APObjectType.ControlBlock: ret = BuildApplicationGroup12(objectData, apObject, objectIdx, maxSize); break;
        case APObjectType.BinaryOutputCommandEvent: ret = BuildApplicationGroup13(objectData, apObject, objectIdx, maxSize); break;
        case APObjectType.BinaryCounter: ret = BuildApplicationGroup20(objectData, apObject, objectIdx, maxSize); break;
        case APObjectType.FrozenCounter: ret = BuildApplicationGroup21(objectData, apObject, objectIdx, maxSize); break;
        case APObjectType.BinaryCounterException: ret = BuildApplicationGroup22(objectData, apObject, objectIdx, maxSize); break;
        case APObjectType.FrozenCounterException: ret = BuildApplicationGroup23(objectData, apObject, objectIdx, maxSize); break;
        case APObjectType.Analog: ret = BuildApplicationGroup30(objectData, apObject, objectIdx, maxSize); break;
        case APObjectType.FrozenAnalog: ret = BuildApplicationGroup31(objectData, apObject, objectIdx, maxSize); break;
        case APObjectType.AnalogException: ret = BuildApplicationGroup32(objectData, apObject, objectIdx, maxSize); break;
        case APObjectType.FrozenAnalogException: ret = BuildApplicationGroup33(objectData, apObject, objectIdx, maxSize); break;
        case APObjectType.AnalogDeadBand: ret = BuildApplicationGroup34(objectData, apObject, objectIdx, maxSize); break;
        case APObjectType.AnalogOutputStatus: ret = BuildApplicationGroup40(objectData, apObject, objectIdx, maxSize); break;
        case APObjectType.AnalogBlock: ret = BuildApplicationGroup41(objectData, apObject, objectIdx, maxSize); break;
        case APObjectType.AnalogOutputEvent: ret = BuildApplicationGroup42(objectData, apObject, objectIdx, maxSize); break;
        case APObjectType.AnalogOutputCommandEvent: ret = BuildApplicationGroup43(objectData, apObject, objectIdx, maxSize); break;
        case APObjectType.TimeDate: ret = BuildApplicationGroup50(objectData, apObject, objectIdx, maxSize); break;
        case APObjectType.TimeDateCto: ret = BuildApplicationGroup51(objectData, apObject, objectIdx, maxSize); break;
        case APObjectType.TimeDelay: ret = BuildApplicationGroup52(objectData, apObject, objectIdx, maxSize); break;
        case APObjectType.FileIdentifier: ret = BuildApplicationGroup70(objectData, apObject, objectIdx, maxSize); break;
        case APObjectType.Indication: ret = BuildApplicationGroup80(objectData, apObject, ref objectIdx, maxSize); break;
        case APObjectType.Storage: ret = BuildApplicationGroup81(objectData, apObject, objectIdx, maxSize); break;
        case APObjectType.DevProfile: ret = BuildApplicationGroup82(objectData, apObject, objectIdx, maxSize); break;
        case APObjectType.Registration: ret = BuildApplicationGroup83(objectData, apObject, objectIdx, maxSize); break;
        case APObjectType.DataSetPrototype: ret = BuildApplicationGroup85(objectData, apObject, objectIdx, maxSize); break;
        case APObjectType.DataSetDescriptor: ret = BuildApplicationGroup86(objectData, apObject, objectIdx, maxSize); break;
        case APObjectType.DataSet: ret = BuildApplicationGroup87(objectData, apObject, objectIdx, maxSize); break;
        case APObjectType.DataSetEvent: ret = BuildApplicationGroup88(objectData, apObject, objectIdx, maxSize); break;
        case APObjectType.Float: ret = BuildApplicationGroup100(objectData, apObject, objectIdx, maxSize); break;
        case APObjectType.Bcd: ret = BuildApplicationGroup101(objectData, apObject, objectIdx, maxSize); break;
        case APObjectType.UnsignedInteger: ret = BuildApplicationGroup102(objectData, apObject, objectIdx, maxSize); break;
        case APObjectType.OctetString: ret = BuildApplicationGroup110(objectData, apObject, objectIdx, maxSize); break;
        case APObjectType.OctetStringException: ret = BuildApplicationGroup111(objectData, apObject, objectIdx, maxSize); break;
        case APObjectType.VirtualTerminal: ret = BuildApplicationGroup112(objectData, apObject, objectIdx, maxSize); break;
        case APObjectType.VirtualTerminalException: ret = BuildApplicationGroup113(objectData, apObject, objectIdx, maxSize); break;
        // Only the authentication group needs direction, addressing, version, the control and
        // function fields, and applicationData. Variation 9 includes the application data built so
        // far in its MAC.
        case APObjectType.Authentication: ret = BuildApplicationGroup120(objectData, apObject, objectIdx, maxSize, direction, rtuName, rtuId, sourceAddress, network, version, applicationData, apControl, apFunction); break;
        case APObjectType.SecurityStatistics: ret = BuildApplicationGroup121(objectData, apObject, objectIdx, maxSize); break;
        case APObjectType.SecurityStatisticsException: ret = BuildApplicationGroup122(objectData, apObject, objectIdx, maxSize); break;
      }
      

      return ret;
    }

    /// <summary>
    /// Chooses what the parser reads after an object header. Prefix code Index0 means no index
    /// comes before each point, so parsing goes straight to Object; any other prefix code means an
    /// index comes first, so Index is next.
    /// </summary>
    public static ParseState NextState(DnpAPObject apObject)
    {
      ParseState ret = apObject.Qualifier.PrefixCode == ObjectPrefixCode.Index0 ? ParseState.Object : ParseState.Index;
      return ret;
    }
    
    /// <summary>
    /// Derives the point count from the qualifier's range code and the header's range values. Any
    /// range code not listed below gives 0.
    /// </summary>
    public static uint NumberPoints(DnpAPObject apObject)
    {
      switch (apObject.Qualifier.RangeCode)
      {
        // For start-stop codes the count is inclusive: Range1 = 3 and Range2 = 10 give 10 - 3 + 1
        // = 8 points. Address codes are counted the same way.
        case RangeSpecifierCode.Range8:
        case RangeSpecifierCode.Range16:
        case RangeSpecifierCode.Range32:
        case RangeSpecifierCode.Address8:
        case RangeSpecifierCode.Address16:
        case RangeSpecifierCode.Address32:
        {
          // The range values are unsigned, so without this guard 5 - 10 + 1 would wrap to a huge
          // count. A stop below the start instead breaks out and returns 0.
          if (apObject.Range2 < apObject.Range1)
          {
            break;
          }

          return apObject.Range2 - apObject.Range1 + 1;
        }
        // For single-count codes and Variable, Range1 already holds the number of points, e.g.
        // Range1 = 4 gives 4.
        case RangeSpecifierCode.Single8:
        case RangeSpecifierCode.Single16:
        case RangeSpecifierCode.Single32:
        case RangeSpecifierCode.Variable:
        {
          return apObject.Range1;
        }
      }
      return 0;
    }

    /// <summary>
    /// Widens the qualifier in place so the range values and every point index fit their fields
    /// before the header is written. The range is adjusted first, then the prefix. Both helpers
    /// call back into this method after a widening step, so one call can climb through more than
    /// one width.
    /// </summary>
    public static void AdjustQualifier(DnpAPObject apObject)
    {
      AdjustQualifierRange(apObject);
      AdjustQualifierPrefix(apObject);
    }

    /// <summary>
    /// Promotes 8-bit range codes to Range16 and 16-bit ones to Range32 when Range1 or Range2 is
    /// too large. Address8 and Address16 are promoted to the Range codes, not to Address codes.
    /// Single8 and Single16 are widened on Range1 alone. Codes already at 32 bits and Variable are
    /// left as they are.
    /// </summary>
    private static void AdjustQualifierRange(DnpAPObject apObject)
    {
      switch (apObject.Qualifier.RangeCode)
      {
        case RangeSpecifierCode.Range8:
        case RangeSpecifierCode.Address8:
        {
          // Example: Range8 with Range2 = 300 becomes Range16. If Range2 were 70000, the recursive
          // call would see Range16 and move on to Range32 in the same call.
          if (apObject.Range1 > 255 || apObject.Range2 > 255)
          {
            apObject.Qualifier.RangeCode = RangeSpecifierCode.Range16;
            AdjustQualifier(apObject);
          }
          break;
        }
        case RangeSpecifierCode.Range16:
        case RangeSpecifierCode.Address16:
        {
          // No recursion here, because Range32 is the widest code and needs no further check.
          if (apObject.Range1 > ushort.MaxValue || apObject.Range2 > ushort.MaxValue)
          {
            apObject.Qualifier.RangeCode = RangeSpecifierCode.Range32;
          }
          break;
        }
        case RangeSpecifierCode.Single8:
        {
          // Example: Single8 with a count of 256 becomes Single16; the recursive call keeps it
          // there unless the count also exceeds 65535.
          if (apObject.Range1 > 255)
          {
            apObject.Qualifier.RangeCode = RangeSpecifierCode.Single16;
            AdjustQualifier(apObject);
          }
          break;
        }
        case RangeSpecifierCode.Single16:
        {
          if (apObject.Range1 > ushort.MaxValue)
          {
            apObject.Qualifier.RangeCode = RangeSpecifierCode.Single32;
          }
          break;
        }
      }
    }

    /// <summary>
    /// Widens the per-point index prefix when a point id is too large: Index1 to Index2 above 255,
    /// and Index2 to Index4 above 65535. Index0 and the other prefix codes are not changed, because
    /// with Index0 no index is written.
    /// </summary>
    private static void AdjustQualifierPrefix(DnpAPObject apObject)
    {
      switch (apObject.Qualifier.PrefixCode)
      {
        case ObjectPrefixCode.Index1:
        {
          foreach (AsePointData pointData in apObject.PointDataVector)
          {
            // At an id that is too large, the prefix is widened and AdjustQualifier reruns both
            // the range and prefix checks. The loop then carries on over the remaining points.
            if (pointData.PointId.PointId > 255)
            {
              apObject.Qualifier.PrefixCode = ObjectPrefixCode.Index2;
              AdjustQualifier(apObject);
            }
          }
          break;
        }
        case ObjectPrefixCode.Index2:
        {
          foreach (AsePointData pointData in apObject.PointDataVector)
          {
            if (pointData.PointId.PointId > ushort.MaxValue)
            {
              apObject.Qualifier.PrefixCode = ObjectPrefixCode.Index4;
              AdjustQualifier(apObject);
            }
          }
          break;
        }
      }
    }

    /// <summary>
    /// Returns the byte count of the range field that follows the qualifier in the object header.
    /// Unknown codes give 0, so a caller that writes no range field also needs no size.
    /// </summary>
    public static int RangeSize(DnpAPObject apObject)
    {
      int ret = 0;
      int maxPow;
      switch (apObject.Qualifier.RangeCode)
      {
        case RangeSpecifierCode.Range8:
        case RangeSpecifierCode.Range16:
        case RangeSpecifierCode.Range32:
        case RangeSpecifierCode.Address8:
        case RangeSpecifierCode.Address16:
        case RangeSpecifierCode.Address32:
        {
          // The per-value width 2^n comes from the enum's numeric value modulo 3. It is doubled
          // because a start value and a stop value both follow. If n works out to 1, each value is
          // 2 bytes and the field is 4 bytes. Reordering the RangeSpecifierCode members would
          // change these sizes.
          maxPow = (int)apObject.Qualifier.RangeCode % 3;
          ret = (int)Math.Pow(2.0, maxPow) * 2;
          break;
        }
        case RangeSpecifierCode.Single8:
        case RangeSpecifierCode.Single16:
        case RangeSpecifierCode.Single32:
        {
          // Same width rule after subtracting 7 from the code, with no doubling because one count
          // follows. n = 2 gives a single 4-byte count.
          maxPow = ((int)apObject.Qualifier.RangeCode - 7) % 3;
          ret = (int)Math.Pow(2.0, maxPow);
          break;
        }
        case RangeSpecifierCode.Variable:
        {
          // The Variable code is given a one-byte field.
          ret = 1;
          break;
        }
      }
      return ret;
    }

    // Application Layer objects (N #by) 
    public static ParseState FunctionState(ParseState parseState, APFunction function, APObjectType groupType)
    {
      // The code treats these request functions as headers only, so parsing ends after the header.
      // File-identifier (group 70) and authentication (group 120) objects keep the caller's state,
      // because they still carry data here. Any other function also returns parseState unchanged.
      switch (function)
      {
        case APFunction.Read:
        case APFunction.Freeze:
        case APFunction.FreezeNA:
        case APFunction.FreezeReset:
        case APFunction.FreezeResetNA:
        case APFunction.InitData:
        case APFunction.EnableUnsolicited:
        case APFunction.DisableUnsolicited:
        case APFunction.AssignClass:
        {
          if (groupType != APObjectType.FileIdentifier && groupType != APObjectType.Authentication)
          {
            return ParseState.Done;
          }
          break;
        }
      }
      return parseState;
    }

    /// <summary>
    /// Writes one device attribute as a type code byte, a length byte, then the value. The type
    /// code and encoder are picked from the runtime type name of the point's Data. The length is
    /// DataSize in bits divided by 8, so DataSize 32 gives 4. A type not listed writes nothing and
    /// still returns true.
    /// </summary>
    private bool BuildApplicationGroup0(ProtocolDataCollection objectData, DnpAPObject apObject, int objectIdx, int maxSize)
    {
      AseTypeData data = apObject.PointDataVector[objectIdx].PointData;
      // The match is on the full type name string, so the namespace is part of each case label.
      string typeName = data.Data.GetType().ToString();
      switch(typeName)
      {
        case "System.Int64":
          {                    
            long int64 = (long)apObject.PointDataVector[objectIdx].PointData;
            byte stringSize = (byte)(data.DataSize / 8);
            if (!objectData.SpaceAvailable(stringSize, maxSize))
            {
              return false;
            }
            objectData.BuildUInt8Data(3); // StringType: Signed integer
            objectData.BuildUInt8Data(stringSize);
            // The ulong cast keeps a negative long's two's-complement bits. BuildData then emits
            // stringSize bytes of that pattern, so -1 with a size of 2 gives two 0xFF bytes.
            objectData.BuildData((ulong)int64, stringSize);
            break;
          }
        case "System.UInt64":
          {            
            ulong uInt64 = (ulong)apObject.PointDataVector[objectIdx].PointData;
            byte stringSize = (byte)(data.DataSize / 8);
            if (!objectData.SpaceAvailable(stringSize, maxSize))
            {
              return false;
            }
            objectData.BuildUInt8Data(2); // StringType: Unsigned integer
            objectData.BuildUInt8Data(stringSize);
            objectData.BuildData((ulong)uInt64, stringSize);
            break;
          }
        case "System.Double":
          {            
            double dbl = (double)apObject.PointDataVector[objectIdx].PointData;
            byte stringSize = (byte)(data.DataSize / 8);
            if (!objectData.SpaceAvailable(stringSize, maxSize))
            {
              return false;
            }
            objectData.BuildUInt8Data(4);                        
            objectData.BuildUInt8Data(stringSize);
            // Only widths of 8 and 4 bytes write a value. Any other DataSize leaves just the type
            // and length bytes.
            if (stringSize == 8)
            {
              objectData.BuildFloatingPoint64Data(dbl);
            }
            if (stringSize == 4)
            {
              objectData.BuildFloatingPoint32Data((float)dbl);
            }
            break;
          }
        case "System.String":
          {            
            string str = (string)apObject.PointDataVector[objectIdx].PointData;
            if (!objectData.SpaceAvailable(str.Length, maxSize))
            {
              return false;
            }
            objectData.BuildUInt8Data(1); // StringType: ASCII
            // The character count is cast to a byte, so lengths above 255 wrap; a 300-character
            // string would record 44.
            objectData.BuildUInt8Data((byte)str.Length);
            objectData.BuildStringData(str);
            break;
          }
        case "BaseData.DigitalData":
          {            
            DigitalData digitalData = (DigitalData)apObject.PointDataVector[objectIdx].PointData;
            byte stringSize = (byte)(data.DataSize / 8);
            if (!objectData.SpaceAvailable(stringSize, maxSize))
            {
              return false;
            }
            objectData.BuildUInt8Data(6);
            objectData.BuildUInt8Data(stringSize);
            // The digital bits are read as an integer from DataVector and written in as many bytes
            // as DataSize gives.
            objectData.BuildData((ulong)digitalData.DataVector, stringSize);
            break;
          }
        case "BaseData.ByteVector":
          {            
            ByteVector byteVector = (ByteVector)apObject.PointDataVector[objectIdx].PointData;
            if (!objectData.SpaceAvailable(byteVector.Items.Count, maxSize))
            {
              return false;
            }                        
            objectData.BuildUInt8Data(254); // StringType: File
            // The byte count is cast to a single byte here as well, so the length field wraps
            // above 255 items.
            objectData.BuildUInt8Data((byte)byteVector.Items.Count);
            objectData.BuildByteVectorData(byteVector);
            break;
          }
      }
      return true;
    }

    // Group 1 Binary Input- (w #ox) 
    // One variation with 1 bit of information per point
    private bool BuildApplicationGroup1(ProtocolDataCollection objectData, DnpAPObject apObject, ref int objectIdx, int maxSize)
    {
      // Bit packing allows up to 8 points per byte when points are addressed by range (prefix
      // Index0). With an index prefix each point needs its own index, so only one point goes in
      // each byte. Example: 12 points with objectIdx at 8 gives min(8, 12 - 8) = 4 points in bits
      // 0-3.
      uint pointsNumber = (uint)Math.Min(8u, NumberPoints(apObject) - (uint)objectIdx);
      if (apObject.Qualifier.PrefixCode != ObjectPrefixCode.Index0)
      {
        pointsNumber = 1;
      }
      byte tempValue;
      switch (apObject.Variation)
      {
        case 1:
        {                    
          if (!objectData.SpaceAvailable(1, maxSize))
          {
            return false;
          }
          tempValue = 0;
          for (int bitPosition = 0; bitPosition < pointsNumber; bitPosition++)
          {
            // Bit i takes the low bit of point objectIdx + i, and objectIdx moves past each point
            // it packs.
            tempValue |= (byte)((0x1 & (long)apObject.PointDataVector[objectIdx++].PointData) << bitPosition);
          }
          objectData.BuildUInt8Data(tempValue);
          // Steps back to the last point packed, so the caller's own increment lands on the first
          // point of the next byte. In the example above the loop leaves objectIdx at 12 and this
          // makes it 11.
          objectIdx--;
          break;
        }
        case 2:
        {                    
          if (!objectData.SpaceAvailable(1, maxSize))
          {
            return false;
          }
          // Only bit 0 of the state survives. It is shifted into bit 7 and the byte cast drops
          // anything higher. State 1 with flags 0x01 gives 0x81, while state 2 gives 256 + flags
          // and so only the flags remain.
          tempValue = (byte)(ulong)apObject.PointDataVector[objectIdx].PointData;
          ulong tempFlags = apObject.PointDataVector[objectIdx].PointData.DataQuality;
          tempValue = (byte)((tempValue << 7) + (int)(tempFlags & 0x7F));
          objectData.BuildUInt8Data(tempValue);
          break;
        }
      }
      return true;
    }

    // Group 2 Binary Input Event- (w/o abs.time #bx)
    // One variation with 1 bit of information and relative time per point
    // Two variations with 1 bit of information and absolute time per point
    private bool BuildApplicationGroup2(ProtocolDataCollection objectData, DnpAPObject apObject, int objectIdx, int maxSize)
    {                      
      // The space checks match the layouts: variation 1 is 1 byte, variation 2 adds the 6-byte
      // absolute time, and variation 3 adds a 2-byte relative time.
      byte tempValue;
      ulong tempFlags;
      switch (apObject.Variation)
      {
        case 1: 
        {                    
          if (!objectData.SpaceAvailable(1, maxSize))
          {
            return false;
          }
          // Event with flags only: the state in bit 7 and the flags in bits 0-6.
          tempValue = (byte)(ulong)apObject.PointDataVector[objectIdx].PointData;
          tempFlags = apObject.PointDataVector[objectIdx].PointData.DataQuality;
          tempValue = (byte)((tempValue << 7) + (int)(tempFlags & 0x7F));
          objectData.BuildUInt8Data(tempValue);
          break;
        }
        case 2: 
        {                    
          if (!objectData.SpaceAvailable(7, maxSize))
          {
            return false;
          }
          tempValue = (byte)(ulong)apObject.PointDataVector[objectIdx].PointData;
          tempFlags = apObject.PointDataVector[objectIdx].PointData.DataQuality;
          tempValue = (byte)((tempValue << 7) + (int)(tempFlags & 0x7F));
          objectData.BuildUInt8Data(tempValue);
          // Appends the point's timestamp, or the VelroNex fallback time when the timestamp is
          // invalid.
          BuildApplicationDateTime(objectData, apObject.PointDataVector[objectIdx].PointData);
          break;
        }
        case 3: 
        {                    
          if (!objectData.SpaceAvailable(3, maxSize))
          {
            return false;
          }
          tempValue = (byte)(ulong)apObject.PointDataVector[objectIdx].PointData;
          tempFlags = apObject.PointDataVector[objectIdx].PointData.DataQuality;
          tempValue = (byte)((tempValue << 7) + (int)(tempFlags & 0x7F));
          objectData.BuildUInt8Data(tempValue);
          // The relative offset needs an absolute event time. It is the point's own timestamp when
          // valid, otherwise the DateTime of a new VelroNex built with BuildUtcDateTime.
          DateTime timestamp = new VelroNex(BuildUtcDateTime).DateTime;
          if(apObject.PointDataVector[objectIdx].PointData.IsTimestampValid())
          {
            timestamp = apObject.PointDataVector[objectIdx].PointData.Timestamp.DateTime;
          }          
          // CommonTime must have been set by a group 51 object built earlier on this instance.
          // Until then it is the default DateTime, and the difference spans centuries.
          TimeSpan timeSpan = timestamp - CommonTime;
          // The millisecond offset is narrowed to 16 bits by truncation, so an event 1500.7 ms
          // after CommonTime is written as 1500.
          objectData.BuildUInt16Data((ushort)timeSpan.TotalMilliseconds);
          break;
        }
      }
      return true;
     }

    // Group 3 Double-bit Binary Input- (w #ox)
    // One variation with 1 bit of information with flags per point
    private bool BuildApplicationGroup3(ProtocolDataCollection objectData, DnpAPObject apObject, ref int objectIdx, int maxSize)
    {
      // Double-bit states take 2 bits each, so at most 4 points fit in a byte. An index prefix
      // again forces one point per byte.
      uint pointsNumber = (uint)Math.Min(4u, NumberPoints(apObject) - (uint)objectIdx);
      if (apObject.Qualifier.PrefixCode != ObjectPrefixCode.Index0)
      {
        pointsNumber = 1;
      }
      byte tempValue;
      switch (apObject.Variation)
      {
        case 1:
        {                    
          if (!objectData.SpaceAvailable(1, maxSize))
          {
            return false;
          }
          tempValue = 0;
          for (int bitPosition = 0; bitPosition < pointsNumber; bitPosition++)
          {
            // Point i lands in bits 2i and 2i+1. States 1, 2, 0, 3 pack to 0x01 | 0x08 | 0x00 |
            // 0xC0 = 0xC9.
            tempValue |= (byte)((0x3 & (long)apObject.PointDataVector[objectIdx++].PointData) << bitPosition * 2);
          }
          objectData.BuildUInt8Data(tempValue);
          // Back to the last packed point, as in group 1, so the caller's increment does not skip
          // a point.
          objectIdx--;
          break;
        }
        case 2:
        {                    
          if (!objectData.SpaceAvailable(1, maxSize))
          {
            return false;
          }
          tempValue = (byte)(ulong)apObject.PointDataVector[objectIdx].PointData;
          ulong tempFlags = apObject.PointDataVector[objectIdx].PointData.DataQuality;
          // The 2-bit state goes in bits 6-7 and six flag bits in bits 0-5. State 2 with flags
          // 0x01 gives 0x80 + 0x01 = 0x81; bits above the state's low two are dropped by the byte
          // cast.
          tempValue = (byte)((tempValue << 6) + (int)(tempFlags & 0x3F));
          objectData.BuildUInt8Data(tempValue);
          break;
        }
      }
      return true;
    }

    // Group 4 Double-bit Binary Input Event- (w/o abs.time #bx)
    // One variation with 1 bit of information and relative time per point
    // Two variations with 1 bit of information and absolute time per point
    private bool BuildApplicationGroup4(ProtocolDataCollection objectData, DnpAPObject apObject, int objectIdx, int maxSize)
    {
      // Same three layouts and sizes as group 2, but the double-bit state takes bits 6-7 and the
      // flags take bits 0-5.
      byte tempValue;
      ulong tempFlags;
      switch (apObject.Variation)
      {
        case 1:
        {                    
          if (!objectData.SpaceAvailable(1, maxSize))
          {
            return false;
          }
          tempValue = (byte)(ulong)apObject.PointDataVector[objectIdx].PointData;
          tempFlags = apObject.PointDataVector[objectIdx].PointData.DataQuality;
          // State 3 with flags 0x3F gives 0xC0 + 0x3F = 0xFF; flag bits above bit 5 are masked
          // off.
          tempValue = (byte)((tempValue << 6) + (int)(tempFlags & 0x3F));
          objectData.BuildUInt8Data(tempValue);
          break;
        }
        case 2:
        {                    
          if (!objectData.SpaceAvailable(7, maxSize))
          {
            return false;
          }
          tempValue = (byte)(ulong)apObject.PointDataVector[objectIdx].PointData;
          tempFlags = apObject.PointDataVector[objectIdx].PointData.DataQuality;
          tempValue = (byte)((tempValue << 6) + (int)(tempFlags & 0x3F));
          objectData.BuildUInt8Data(tempValue);
          BuildApplicationDateTime(objectData, apObject.PointDataVector[objectIdx].PointData);
          break;
        }
        case 3:
        {                    
          if (!objectData.SpaceAvailable(3, maxSize))
          {
            return false;
          }
          tempValue = (byte)(ulong)apObject.PointDataVector[objectIdx].PointData;
          tempFlags = apObject.PointDataVector[objectIdx].PointData.DataQuality;
          tempValue = (byte)((tempValue << 6) + (int)(tempFlags & 0x3F));
          objectData.BuildUInt8Data(tempValue);
          // Relative time uses the same timestamp fallback as group 2.
          DateTime timestamp = new VelroNex(BuildUtcDateTime).DateTime;
          if(apObject.PointDataVector[objectIdx].PointData.IsTimestampValid())
          {
            timestamp = apObject.PointDataVector[objectIdx].PointData.Timestamp.DateTime;
          }
          // Depends on CommonTime from an earlier group 51 object, as in group 2.
          TimeSpan timeSpan = timestamp - CommonTime;
          objectData.BuildUInt16Data((ushort)timeSpan.TotalMilliseconds);
          break;
        }
      }
      return true;
    }

    // Group 10 Binary Output- (w #ox)
    // One variation with 1 bit of information per point
    private bool BuildApplicationGroup10(ProtocolDataCollection objectData, DnpAPObject apObject, ref int objectIdx, int maxSize)
    {
      // Packed like group 1 variation 1: eight output states per byte under range addressing, one
      // per byte with an index prefix.
      uint pointsNumber = (uint)Math.Min(8u, NumberPoints(apObject) - (uint)objectIdx);
      if (apObject.Qualifier.PrefixCode != ObjectPrefixCode.Index0)
      {
        pointsNumber = 1;
      }
      byte tempValue;
      switch (apObject.Variation)
      {
        case 1:
        {                    
          if (!objectData.SpaceAvailable(1, maxSize))
          {
            return false;
          }
          tempValue = 0;
          for (int bitPosition = 0; bitPosition < pointsNumber; bitPosition++)
          {
            // Only bit 0 of each point value is used, so a value of 2 packs as 0.
            tempValue |= (byte)((0x1 & (long)apObject.PointDataVector[objectIdx++].PointData) << bitPosition);
          }
          objectData.BuildUInt8Data(tempValue);
          // Leaves objectIdx on the last packed point for the caller's increment.
          objectIdx--;
          break;
        }

        case 2:
        { 
          // One variation with 1 bit of information with flags per point                   
          if (!objectData.SpaceAvailable(1, maxSize))
          {
            return false;
          }
          tempValue = (byte)(ulong)apObject.PointDataVector[objectIdx].PointData;
          ulong tempFlags = apObject.PointDataVector[objectIdx].PointData.DataQuality;
          // State in bit 7 and flags in bits 0-6, as in group 1 variation 2.
          tempValue = (byte)((tempValue << 7) + (int)(tempFlags & 0x7F));
          objectData.BuildUInt8Data(tempValue);
          break;
        }
      }
      return true;
    }

    // Group 11 Binary Output Event- (w/o abs.time #bx)
    // One variation with 1 bit of information w/o time per point
    // Two variations with 1 bit of information and absolute time per point
    private bool BuildApplicationGroup11(ProtocolDataCollection objectData, DnpAPObject apObject, int objectIdx, int maxSize)
    {                    
      // Variation 1 is the single state-and-flags byte; variation 2 appends the 6-byte time, 7
      // bytes in all.
      byte tempValue;
      ulong tempFlags;
      switch (apObject.Variation)
      {
        case 1: 
        {                    
          if (!objectData.SpaceAvailable(1, maxSize))
          {
            return false;
          }
          tempValue = (byte)(ulong)apObject.PointDataVector[objectIdx].PointData;
          tempFlags = apObject.PointDataVector[objectIdx].PointData.DataQuality;
          // As in group 2 variation 1, the state goes in bit 7.
          tempValue = (byte)((tempValue << 7) + (int)(tempFlags & 0x7F));
          objectData.BuildUInt8Data(tempValue);
          break;
        }
        case 2: 
        {                    
          if (!objectData.SpaceAvailable(7, maxSize))
          {
            return false;
          }
          tempValue = (byte)(ulong)apObject.PointDataVector[objectIdx].PointData;
          tempFlags = apObject.PointDataVector[objectIdx].PointData.DataQuality;
          tempValue = (byte)((tempValue << 7) + (int)(tempFlags & 0x7F));
          objectData.BuildUInt8Data(tempValue);
          // Appends the event time, or the VelroNex fallback time when the timestamp is invalid.
          BuildApplicationDateTime(objectData, apObject.PointDataVector[objectIdx].PointData);
          break;
        }
      }
      return true;
    }

    // Group 12 Binary Command-
    // One variation with 1 bit of information per point
    private bool BuildApplicationGroup12(ProtocolDataCollection objectData, DnpAPObject apObject, int objectIdx, int maxSize)
    {                    
      // Variations 1 and 2 write an 11-byte control block: code 1 byte, count 1, on-time 4,
      // off-time 4, status 1.
      switch (apObject.Variation)
      {
        case 1:
        case 2:
        {        
          if (!objectData.SpaceAvailable(11, maxSize))
          {
            return false;
          }            
          // The relay settings travel with the point, while the command itself is the point value.
          DnpRelayControl control = apObject.PointDataVector[objectIdx].PointRelayControl;            
          // The command enum is recovered from the point value through long and int casts.
          RelayCommand cmd = (RelayCommand)(int)(long)apObject.PointDataVector[objectIdx].PointData;

          // The control code written depends on the relay type and the command. Combinations not
          // listed keep whatever ControlCode the control already held, and that value is written
          // unchanged.
          switch (control.RelayType)
          {
            case APRelayType.Breaker:
            {
              switch (cmd)
              {
                case RelayCommand.Trip: control.ControlCode = 0x81; break;
                case RelayCommand.Close: control.ControlCode = 0x41; break;
              }
              break;
            }                        
            case APRelayType.Latching:
            {
              switch (cmd)
              {
                case RelayCommand.Trip: control.ControlCode = 0x04; break;
                case RelayCommand.Close: control.ControlCode = 0x03; break;
              }
              break;
            }
            case APRelayType.Momentary:
            {
              // Momentary relays get the same code for every command.
              control.ControlCode = 0x01;
              break;
            }
          }
                    
          // The chosen code is written back into the point's control object before being emitted,
          // so it stays on the point after this call.
          objectData.BuildUInt8Data(control.ControlCode);
          objectData.BuildUInt8Data(control.Count);
          objectData.BuildUInt32Data(control.OnTime);
          objectData.BuildUInt32Data(control.OffTime);            
          objectData.BuildUInt8Data((byte)control.Status);
          break;
        }

        case 3: 
        {           
          // Variation 3 writes one byte taken from the low bits of the point value.
          if (!objectData.SpaceAvailable(1, maxSize))
          {
            return false;
          }
          byte tempValue = (byte)(ulong)apObject.PointDataVector[objectIdx].PointData;
          objectData.BuildUInt8Data(tempValue);                    
          break;
        }
      }
      return true;
    }

    // Group 13 Binary Output Event- (w/o abs.time #bx)
    // One variation with 1 bit of information w/o time per point
    // Two variations with 1 bit of information and absolute time per point
    private bool BuildApplicationGroup13(ProtocolDataCollection objectData, DnpAPObject apObject, int objectIdx, int maxSize)
    {
      // Same layouts as group 11: one state-and-flags byte, with a 6-byte time added in variation
      // 2.
      byte tempValue;
      ulong tempFlags;
      switch (apObject.Variation)
      {
        case 1:         
        {
          if (!objectData.SpaceAvailable(1, maxSize))
          {
            return false;
          }
          if (!objectData.SpaceAvailable(1, maxSize))
          {
            return false;
          }
          tempValue = (byte)(ulong)apObject.PointDataVector[objectIdx].PointData;
          tempFlags = apObject.PointDataVector[objectIdx].PointData.DataQuality;
          // As in group 2 variation 1, the state goes in bit 7.
          tempValue = (byte)((tempValue << 7) + (int)(tempFlags & 0x7F));
          objectData.BuildUInt8Data(tempValue);
          break;
        }
        case 2: 
        {                    
          if (!objectData.SpaceAvailable(7, maxSize))
          {
            return false;
          }
          tempValue = (byte)(ulong)apObject.PointDataVector[objectIdx].PointData;
          tempFlags = apObject.PointDataVector[objectIdx].PointData.DataQuality;
          tempValue = (byte)((tempValue << 7) + (int)(tempFlags & 0x7F));
          objectData.BuildUInt8Data(tempValue);
          // The time part uses the point's timestamp or the VelroNex fallback time.
          BuildApplicationDateTime(objectData, apObject.PointDataVector[objectIdx].PointData);
          break;
        }
      }
      return true;
    }

    // Group 20 Counter-(w #ox)
    // Two variations with 32 or 16 bits of information w/ flags per point
    // Two variations with 32 or 16 deltas w/ flags per point
    // Four variations without flags per point
    private bool BuildApplicationGroup20(ProtocolDataCollection objectData, DnpAPObject apObject, int objectIdx, int maxSize)
    {
      // Variations are paired by layout: 1/3 flags + 32 bits, 2/4 flags + 16 bits, 5/7 32 bits
      // only, 6/8 16 bits only. The flag byte is always written before the value.
      uint tempUint32;
      byte tempFlags;
      ushort tempUint16;
      switch (apObject.Variation)
      {
        case 1: 
        case 3:
        {                    
          if (!objectData.SpaceAvailable(5, maxSize))
          {
            return false;
          }
          // The value is cut to the field width through ulong, so 0x1_0000_0005 is written as 5.
          tempUint32 = (uint)(ulong)apObject.PointDataVector[objectIdx].PointData;
          // Only the low 8 bits of DataQuality go out as the flag byte.
          tempFlags = (byte)apObject.PointDataVector[objectIdx].PointData.DataQuality; 
          objectData.BuildUInt8Data(tempFlags);
          objectData.BuildUInt32Data(tempUint32);
          break;
        }
        case 2:
        case 4:
        {                    
          if (!objectData.SpaceAvailable(3, maxSize))
          {
            return false;
          }
          // A 16-bit counter keeps the low half: 70000 is written as 4464.
          tempUint16 = (ushort)(ulong)apObject.PointDataVector[objectIdx].PointData;
          tempFlags = (byte)apObject.PointDataVector[objectIdx].PointData.DataQuality; 
          objectData.BuildUInt8Data(tempFlags);
          objectData.BuildUInt16Data(tempUint16);
          break;
        }
        case 5: 
        case 7:
        {                    
          if (!objectData.SpaceAvailable(4, maxSize))
          {
            return false;
          }
          tempUint32 = (uint)(ulong)apObject.PointDataVector[objectIdx].PointData;
          objectData.BuildUInt32Data(tempUint32);
          break;
        }
        case 6:
        case 8:
        {                    
          if (!objectData.SpaceAvailable(2, maxSize))
          {
            return false;
          }
          tempUint16 = (ushort)(ulong)apObject.PointDataVector[objectIdx].PointData;
          objectData.BuildUInt16Data(tempUint16);
          break;
        }
      }
      return true;
    }

    // Group 21 Frozen Counter-
    // Nine variations with 32 or 16 bits of information w/ flags w/ or w/o time per point
    // Six variations with 32 or 16 deltas w/ flags w/ or w/o time per point
    // Six variations without flags w/ or w/o time per point
    private bool BuildApplicationGroup21(ProtocolDataCollection objectData, DnpAPObject apObject, int objectIdx, int maxSize)
    {
      // Frozen counters add 5/7 and 6/8 layouts with a 6-byte time after the value, plus 9/11 and
      // 10/12 with no flag byte.
      uint tempUint32;
      byte tempFlags;
      ushort tempUint16;
      switch (apObject.Variation)
      {
        case 1: 
        case 3:
        {                    
          if (!objectData.SpaceAvailable(5, maxSize))
          {
            return false;
          }
          tempUint32 = (uint)(ulong)apObject.PointDataVector[objectIdx].PointData;
          tempFlags = (byte)apObject.PointDataVector[objectIdx].PointData.DataQuality;
          objectData.BuildUInt8Data(tempFlags);
          objectData.BuildUInt32Data(tempUint32);
          break;
        }
        case 2: 
        case 4:
        {                    
          if (!objectData.SpaceAvailable(3, maxSize))
          {
            return false;
          }
          tempUint16 = (ushort)(ulong)apObject.PointDataVector[objectIdx].PointData;
          tempFlags = (byte)apObject.PointDataVector[objectIdx].PointData.DataQuality;
          objectData.BuildUInt8Data(tempFlags);
          objectData.BuildUInt16Data(tempUint16);
          break;
        }
        case 5: 
        case 7:
        {                    
          // Flags 1 + value 4 + time 6 = 11 bytes.
          if (!objectData.SpaceAvailable(11, maxSize))
          {
            return false;
          }
          tempUint32 = (uint)(ulong)apObject.PointDataVector[objectIdx].PointData;
          tempFlags = (byte)apObject.PointDataVector[objectIdx].PointData.DataQuality; 
          objectData.BuildUInt8Data(tempFlags);
          objectData.BuildUInt32Data(tempUint32);
          BuildApplicationDateTime(objectData,apObject.PointDataVector[objectIdx].PointData);
          break;
        }
        case 6:
        case 8:
        {                    
          // Flags 1 + value 2 + time 6 = 9 bytes.
          if (!objectData.SpaceAvailable(9, maxSize))
          {
            return false;
          }
          tempUint16 = (ushort)(ulong)apObject.PointDataVector[objectIdx].PointData;
          tempFlags = (byte)apObject.PointDataVector[objectIdx].PointData.DataQuality; 
          objectData.BuildUInt8Data(tempFlags);
          objectData.BuildUInt16Data(tempUint16);
          BuildApplicationDateTime(objectData, apObject.PointDataVector[objectIdx].PointData);
          break;
        }
        case 9: 
        case 11:
        {                    
          if (!objectData.SpaceAvailable(4, maxSize))
          {
            return false;
          }
          tempUint32 = (uint)(ulong)apObject.PointDataVector[objectIdx].PointData;
          objectData.BuildUInt32Data(tempUint32);
          break;
        }
        case 10:
        case 12:
        {                    
          if (!objectData.SpaceAvailable(2, maxSize))
          {
            return false;
          }
          tempUint16 = (ushort)(ulong)apObject.PointDataVector[objectIdx].PointData;
          objectData.BuildUInt16Data(tempUint16);
          break;
        }
      }
      return true;
    }

    // Group 22 Counter Event-
    // Two variations with 32 or 16 bits of information w/ flags w/o time per point
    // Four variations with 32 or 16 bits of information w/ flags w/ time per point
    private bool BuildApplicationGroup22(ProtocolDataCollection objectData, DnpAPObject apObject, int objectIdx, int maxSize)
    {
      // Counter events use the group 21 layouts for variations 1-8; there are no flag-free
      // variations here.
      uint tempUint32;
      byte tempFlags;
      ushort tempUint16;
      switch (apObject.Variation)
      {
        case 1: 
        case 3:
        {                    
          if (!objectData.SpaceAvailable(5, maxSize))
          {
            return false;
          }
          tempUint32 = (uint)(ulong)apObject.PointDataVector[objectIdx].PointData;
          tempFlags = (byte)apObject.PointDataVector[objectIdx].PointData.DataQuality;
          objectData.BuildUInt8Data(tempFlags);
          objectData.BuildUInt32Data(tempUint32);
          break;
        }
        case 2: 
        case 4:
        {                    
          if (!objectData.SpaceAvailable(3, maxSize))
          {
            return false;
          }
          tempUint16 = (ushort)(ulong)apObject.PointDataVector[objectIdx].PointData;
          tempFlags = (byte)apObject.PointDataVector[objectIdx].PointData.DataQuality; 
          objectData.BuildUInt8Data(tempFlags);
          objectData.BuildUInt16Data(tempUint16);
          break;
        }
        case 5: 
        case 7:
        {                    
          // Flags, 32-bit value, then the event time: 11 bytes.
          if (!objectData.SpaceAvailable(11, maxSize))
          {
            return false;
          }
          tempUint32 = (uint)(ulong)apObject.PointDataVector[objectIdx].PointData;
          tempFlags = (byte)apObject.PointDataVector[objectIdx].PointData.DataQuality; 
          objectData.BuildUInt8Data(tempFlags);
          objectData.BuildUInt32Data(tempUint32);
          BuildApplicationDateTime(objectData,apObject.PointDataVector[objectIdx].PointData);
          break;
        }
        case 6:
        case 8:
        {                    
          if (!objectData.SpaceAvailable(9, maxSize))
          {
            return false;
          }
          tempUint16 = (ushort)(ulong)apObject.PointDataVector[objectIdx].PointData;
          tempFlags = (byte)apObject.PointDataVector[objectIdx].PointData.DataQuality; 
          objectData.BuildUInt8Data(tempFlags);
          objectData.BuildUInt16Data(tempUint16);
          BuildApplicationDateTime(objectData, apObject.PointDataVector[objectIdx].PointData);
          break;
        }
      }
      return true;
    }

    // Group 23 Frozen Counter Event-
    // Six variations with 32 or 16 bits of information w/ flags w/ or w/o time per point
    private bool BuildApplicationGroup23(ProtocolDataCollection objectData, DnpAPObject apObject, int objectIdx, int maxSize)
    {
      // Same layouts and sizes as group 22.
      uint tempUint32;
      byte tempFlags;
      ushort tempUint16;
      switch (apObject.Variation)
      {
        case 1: 
        case 3:
        {                    
          if (!objectData.SpaceAvailable(5, maxSize))
          {
            return false;
          }
          tempUint32 = (uint)(ulong)apObject.PointDataVector[objectIdx].PointData;
          tempFlags = (byte)apObject.PointDataVector[objectIdx].PointData.DataQuality; 
          objectData.BuildUInt8Data(tempFlags);
          objectData.BuildUInt32Data(tempUint32);
          break;
        }
        case 2: 
        case 4:
        {                    
          if (!objectData.SpaceAvailable(3, maxSize))
          {
            return false;
          }
          tempUint16 = (ushort)(ulong)apObject.PointDataVector[objectIdx].PointData;
          tempFlags = (byte)apObject.PointDataVector[objectIdx].PointData.DataQuality; 
          objectData.BuildUInt8Data(tempFlags);
          objectData.BuildUInt16Data(tempUint16);
          break;
        }
        case 5: 
        case 7:
        {                    
          // Flags, 32-bit value and 6-byte time, with the timestamp fallback from
          // BuildApplicationDateTime.
          if (!objectData.SpaceAvailable(11, maxSize))
          {
            return false;
          }
          tempUint32 = (uint)(ulong)apObject.PointDataVector[objectIdx].PointData;
          tempFlags = (byte)apObject.PointDataVector[objectIdx].PointData.DataQuality;
          objectData.BuildUInt8Data(tempFlags);
          objectData.BuildUInt32Data(tempUint32);
          BuildApplicationDateTime(objectData, apObject.PointDataVector[objectIdx].PointData);
          break;
        }
        case 6:
        case 8:
        {                    
          if (!objectData.SpaceAvailable(9, maxSize))
          {
            return false;
          }
          tempUint16 =(ushort)(ulong)apObject.PointDataVector[objectIdx].PointData;
          tempFlags = (byte)apObject.PointDataVector[objectIdx].PointData.DataQuality;
          objectData.BuildUInt8Data(tempFlags);
          objectData.BuildUInt16Data(tempUint16);
          BuildApplicationDateTime(objectData, apObject.PointDataVector[objectIdx].PointData);
          break;
        }
      }
      return true;
    }

    // Group 30 Analog Input- (w #ox)
    // Five variations with 32 or 16 bits of information w/ flags per point
    // Two variations with floating point w/ flags per point
    private bool BuildApplicationGroup30(ProtocolDataCollection objectData, DnpAPObject apObject, int objectIdx, int maxSize)
    {
      // Signed analog layouts: 1 flags + int32, 2 flags + int16, 3 int32, 4 int16, 5 flags +
      // float, 6 flags + double.
      int tempInt32;
      byte tempFlags;
      short tempInt16;
      switch (apObject.Variation)
      {
        case 1: 
        {                    
          if (!objectData.SpaceAvailable(5, maxSize))
          {
            return false;
          }
          // The value is narrowed from long to int, keeping the low 32 bits.
          tempInt32 = (int)(long)apObject.PointDataVector[objectIdx].PointData;
          tempFlags = (byte)apObject.PointDataVector[objectIdx].PointData.DataQuality;
          objectData.BuildUInt8Data(tempFlags);
          objectData.BuildInt32Data(tempInt32);
          break;
        }
        case 2:
        {                    
          if (!objectData.SpaceAvailable(3, maxSize))
          {
            return false;
          }
          // Narrowing to 16 bits keeps the low half, so 70000 becomes 4464 and 40000 becomes
          // -25536.
          tempInt16 = (short)(long)apObject.PointDataVector[objectIdx].PointData;
          tempFlags = (byte)apObject.PointDataVector[objectIdx].PointData.DataQuality;
          objectData.BuildUInt8Data(tempFlags);
          objectData.BuildInt16Data(tempInt16);
          break;
        }
        case 3:
        {                    
          if (!objectData.SpaceAvailable(4, maxSize))
          {
            return false;
          }
          tempInt32 = (int)(long)apObject.PointDataVector[objectIdx].PointData;
          objectData.BuildInt32Data(tempInt32);
          break;
        }
        case 4:
        {                    
          if (!objectData.SpaceAvailable(2, maxSize))
          {
            return false;
          }
          tempInt16 =  (short)(long)apObject.PointDataVector[objectIdx].PointData;
          objectData.BuildInt16Data(tempInt16);
          break;
        }
        case 5:
        {                    
          if (!objectData.SpaceAvailable(5, maxSize))
          {
            return false;
          }
          // The stored double is narrowed to single precision, so precision beyond about seven
          // digits is lost.
          float tempFloat = (float)(double)apObject.PointDataVector[objectIdx].PointData;
          tempFlags = (byte)apObject.PointDataVector[objectIdx].PointData.DataQuality;
          objectData.BuildUInt8Data(tempFlags);
          objectData.BuildFloatingPoint32Data(tempFloat);
          break;
        }
        case 6:
        {                    
          if (!objectData.SpaceAvailable(9, maxSize))
          {
            return false;
          }
          double tempFloat = (double)apObject.PointDataVector[objectIdx].PointData;
          tempFlags = (byte)apObject.PointDataVector[objectIdx].PointData.DataQuality;
          objectData.BuildUInt8Data(tempFlags);
          objectData.BuildFloatingPoint64Data(tempFloat);
          break;
        }
      }
      return true;
    }

    // Group 31 Frozen Analog Input-  (w #ox)
    // Eight variations with 32 or 16 bits of information w/ flags w/ or w/o time per point
    // Two variations with floating point w/ flags w/ or w/o time per point
    private bool BuildApplicationGroup31(ProtocolDataCollection objectData, DnpAPObject apObject, int objectIdx, int maxSize)
    {
      // Frozen analog: 1-2 with flags, 3-4 with flags plus a 6-byte time, 5-6 without flags, 7-8
      // as float and double with flags.
      int tempInt32;
      byte tempFlags;
      short tempInt16;
      switch (apObject.Variation)
      {
        case 1: 
        {                    
          if (!objectData.SpaceAvailable(5, maxSize))
          {
            return false;
          }
          tempInt32 = (int)(long)apObject.PointDataVector[objectIdx].PointData;
          tempFlags = (byte)apObject.PointDataVector[objectIdx].PointData.DataQuality;
          objectData.BuildUInt8Data(tempFlags);
          objectData.BuildInt32Data(tempInt32);
          break;
        }
        case 2: 
        {                    
          if (!objectData.SpaceAvailable(3, maxSize))
          {
            return false;
          }
          tempInt16 = (short)(long)apObject.PointDataVector[objectIdx].PointData;
          tempFlags = (byte)apObject.PointDataVector[objectIdx].PointData.DataQuality;
          objectData.BuildUInt8Data(tempFlags);
          objectData.BuildInt16Data(tempInt16);
          break;
        }
        case 3:
        {                    
          // Flags 1 + int32 4 + time 6 = 11 bytes.
          if (!objectData.SpaceAvailable(11, maxSize))
          {
            return false;
          }
          tempInt32 = (int)(long)apObject.PointDataVector[objectIdx].PointData;
          tempFlags = (byte)apObject.PointDataVector[objectIdx].PointData.DataQuality;
          objectData.BuildUInt8Data(tempFlags);
          objectData.BuildInt32Data(tempInt32);
          BuildApplicationDateTime(objectData, apObject.PointDataVector[objectIdx].PointData);
          break;
        }
        case 4:
        {                    
          if (!objectData.SpaceAvailable(9, maxSize))
          {
            return false;
          }
          tempInt16 =  (short)(long)apObject.PointDataVector[objectIdx].PointData;
          tempFlags = (byte)apObject.PointDataVector[objectIdx].PointData.DataQuality;
          objectData.BuildUInt8Data(tempFlags);
          objectData.BuildInt16Data(tempInt16);
          BuildApplicationDateTime(objectData, apObject.PointDataVector[objectIdx].PointData);
          break;
        }
        case 5:
        {                    
          if (!objectData.SpaceAvailable(4, maxSize))
          {
            return false;
          }
          tempInt32 = (int)(long)apObject.PointDataVector[objectIdx].PointData;
          objectData.BuildInt32Data(tempInt32);
          break;
        }
        case 6:
        {                    
          if (!objectData.SpaceAvailable(2, maxSize))
          {
            return false;
          }
          tempInt16 =  (short)(long)apObject.PointDataVector[objectIdx].PointData;
          objectData.BuildInt16Data(tempInt16);
          break;
        }
        case 7:
        {                    
          if (!objectData.SpaceAvailable(5, maxSize))
          {
            return false;
          }
          float tempFloat = (float)(double)apObject.PointDataVector[objectIdx].PointData;
          tempFlags = (byte)apObject.PointDataVector[objectIdx].PointData.DataQuality;
          objectData.BuildUInt8Data(tempFlags);
          objectData.BuildFloatingPoint32Data(tempFloat);
          break;
        }
        case 8:
        {                    
          if (!objectData.SpaceAvailable(9, maxSize))
          {
            return false;
          }
          double tempFloat = (double)apObject.PointDataVector[objectIdx].PointData;
          tempFlags = (byte)apObject.PointDataVector[objectIdx].PointData.DataQuality;
          objectData.BuildUInt8Data(tempFlags);
          objectData.BuildFloatingPoint64Data(tempFloat);
          break;
        }
      }
      return true;
    }

    // Group 32 Analog Input Event-
    // Eight variations with 32 or 16 bits of information w/ flags w/ or w/o time per point
    // Two variations with floating point w/ flags w/ or w/o time per point
    private bool BuildApplicationGroup32(ProtocolDataCollection objectData, DnpAPObject apObject, int objectIdx, int maxSize)
    {
      // Analog events: 1-2 without time, 3-4 with time, 5-6 float or double, 7-8 float or double
      // with time. Variation 8 needs 1 + 8 + 6 = 15 bytes.
      int tempInt32;
      byte tempFlags;
      short tempInt16;
      float tempFloat;
      double tempDouble;
      switch (apObject.Variation)
      {
        case 1: 
        {                    
          if (!objectData.SpaceAvailable(5, maxSize))
          {
            return false;
          }
          tempInt32 = (int)(long)apObject.PointDataVector[objectIdx].PointData;
          tempFlags = (byte)apObject.PointDataVector[objectIdx].PointData.DataQuality;
          objectData.BuildUInt8Data(tempFlags);
          objectData.BuildInt32Data(tempInt32);
          break;
        }
        case 2: 
        {                    
          if (!objectData.SpaceAvailable(3, maxSize))
          {
            return false;
          }
          tempInt16 = (short)(long)apObject.PointDataVector[objectIdx].PointData;
          tempFlags = (byte)apObject.PointDataVector[objectIdx].PointData.DataQuality;
          objectData.BuildUInt8Data(tempFlags);
          objectData.BuildInt16Data(tempInt16);
          break;
        }
        case 3:
        {                    
          if (!objectData.SpaceAvailable(11, maxSize))
          {
            return false;
          }
          tempInt32 = (int)(long)apObject.PointDataVector[objectIdx].PointData;
          tempFlags = (byte)apObject.PointDataVector[objectIdx].PointData.DataQuality;
          objectData.BuildUInt8Data(tempFlags);
          objectData.BuildInt32Data(tempInt32);
          BuildApplicationDateTime(objectData, apObject.PointDataVector[objectIdx].PointData);
          break;
        }
        case 4:
        {                    
          if (!objectData.SpaceAvailable(9, maxSize))
          {
            return false;
          }
          tempInt16 = (short)(long)apObject.PointDataVector[objectIdx].PointData;
          tempFlags = (byte)apObject.PointDataVector[objectIdx].PointData.DataQuality;
          objectData.BuildUInt8Data(tempFlags);
          objectData.BuildInt16Data(tempInt16);
          BuildApplicationDateTime(objectData, apObject.PointDataVector[objectIdx].PointData);
          break;
        }
        case 5:
        {                    
          if (!objectData.SpaceAvailable(5, maxSize))
          {
            return false;
          }
          tempFloat = (float)(double)apObject.PointDataVector[objectIdx].PointData;
          tempFlags = (byte)apObject.PointDataVector[objectIdx].PointData.DataQuality;
          objectData.BuildUInt8Data(tempFlags);
          objectData.BuildFloatingPoint32Data(tempFloat);
          break;
        }
        case 6:
        {                    
          if (!objectData.SpaceAvailable(9, maxSize))
          {
            return false;
          }
          tempDouble = (double)apObject.PointDataVector[objectIdx].PointData;
          tempFlags = (byte)apObject.PointDataVector[objectIdx].PointData.DataQuality;
          objectData.BuildUInt8Data(tempFlags);
          objectData.BuildFloatingPoint64Data(tempDouble);
          break;
        }
        case 7:
        {                    
          if (!objectData.SpaceAvailable(11, maxSize))
          {
            return false;
          }
          // The float value is followed by the 6-byte event time: 1 + 4 + 6 = 11 bytes.
          tempFloat = (float)(double)apObject.PointDataVector[objectIdx].PointData;
          tempFlags = (byte)apObject.PointDataVector[objectIdx].PointData.DataQuality;
          objectData.BuildUInt8Data(tempFlags);
          objectData.BuildFloatingPoint32Data(tempFloat);
          BuildApplicationDateTime(objectData, apObject.PointDataVector[objectIdx].PointData);
          break;
        }
        case 8:
        {                    
          if (!objectData.SpaceAvailable(15, maxSize))
          {
            return false;
          }
          tempDouble = (double)apObject.PointDataVector[objectIdx].PointData;
          tempFlags = (byte)apObject.PointDataVector[objectIdx].PointData.DataQuality;
          objectData.BuildUInt8Data(tempFlags);
          objectData.BuildFloatingPoint64Data(tempDouble);
          BuildApplicationDateTime(objectData, apObject.PointDataVector[objectIdx].PointData);
          break;
        }
      }
      return true;
    }

    // Group 33 Frozen Analog Input Event-
    // Eight variations with 32 or 16 bits of information w/ flags w/ or w/o time per point
    // Two variations with floating point w/ flags w/ or w/o time per point
    private bool BuildApplicationGroup33(ProtocolDataCollection objectData, DnpAPObject apObject, int objectIdx, int maxSize)
    {
      // Same layouts and sizes as group 32.
      int tempInt32;
      byte tempFlags;
      short tempInt16;
      float tempFloat;
      double tempDouble;
      switch (apObject.Variation)
      {
        case 1: 
        {                    
          if (!objectData.SpaceAvailable(5, maxSize))
          {
            return false;
          }
          tempInt32 = (int)(long)apObject.PointDataVector[objectIdx].PointData;
          tempFlags = (byte)apObject.PointDataVector[objectIdx].PointData.DataQuality;
          objectData.BuildUInt8Data(tempFlags);
          objectData.BuildInt32Data(tempInt32);
          break;
        }
        case 2: 
        {                    
          if (!objectData.SpaceAvailable(3, maxSize))
          {
            return false;
          }
          tempInt16 = (short)(long)apObject.PointDataVector[objectIdx].PointData;
          tempFlags = (byte)apObject.PointDataVector[objectIdx].PointData.DataQuality;
          objectData.BuildUInt8Data(tempFlags);
          objectData.BuildInt16Data(tempInt16);
          break;
        }
        case 3:
        {                    
          if (!objectData.SpaceAvailable(11, maxSize))
          {
            return false;
          }
          tempInt32 =  (int)(long)apObject.PointDataVector[objectIdx].PointData;
          tempFlags = (byte)apObject.PointDataVector[objectIdx].PointData.DataQuality;
          objectData.BuildUInt8Data(tempFlags);
          objectData.BuildInt32Data(tempInt32);
          BuildApplicationDateTime(objectData, apObject.PointDataVector[objectIdx].PointData);
          break;
        }
        case 4:
        {                    
          if (!objectData.SpaceAvailable(9, maxSize))
          {
            return false;
          }
          tempInt16 = (short)(long)apObject.PointDataVector[objectIdx].PointData;
          tempFlags = (byte)apObject.PointDataVector[objectIdx].PointData.DataQuality;
          objectData.BuildUInt8Data(tempFlags);
          objectData.BuildInt16Data(tempInt16);
          BuildApplicationDateTime(objectData, apObject.PointDataVector[objectIdx].PointData);
          break;
        }
        case 5:
        {                    
          if (!objectData.SpaceAvailable(5, maxSize))
          {
            return false;
          }
          tempFloat = (float)(double)apObject.PointDataVector[objectIdx].PointData;
          tempFlags = (byte)apObject.PointDataVector[objectIdx].PointData.DataQuality;
          objectData.BuildUInt8Data(tempFlags);
          objectData.BuildFloatingPoint32Data(tempFloat);
          break;
        }
        case 6:
        {                    
          if (!objectData.SpaceAvailable(9, maxSize))
          {
            return false;
          }
          tempDouble = (double)apObject.PointDataVector[objectIdx].PointData;
          tempFlags = (byte)apObject.PointDataVector[objectIdx].PointData.DataQuality;
          objectData.BuildUInt8Data(tempFlags);
          objectData.BuildFloatingPoint64Data(tempDouble);
          break;
        }
        case 7:
        {                    
          if (!objectData.SpaceAvailable(11, maxSize))
          {
            return false;
          }
          tempFloat = (float)(double)apObject.PointDataVector[objectIdx].PointData;
          tempFlags = (byte)apObject.PointDataVector[objectIdx].PointData.DataQuality;
          objectData.BuildUInt8Data(tempFlags);
          objectData.BuildFloatingPoint32Data(tempFloat);
          BuildApplicationDateTime(objectData, apObject.PointDataVector[objectIdx].PointData);
          break;
        }
        case 8:
        {                    
          // Flags 1 + double 8 + time 6 = 15 bytes.
          if (!objectData.SpaceAvailable(15, maxSize))
          {
            return false;
          }
          tempDouble = (double)apObject.PointDataVector[objectIdx].PointData;
          tempFlags = (byte)apObject.PointDataVector[objectIdx].PointData.DataQuality;
          objectData.BuildUInt8Data(tempFlags);
          objectData.BuildFloatingPoint64Data(tempDouble);
          BuildApplicationDateTime(objectData, apObject.PointDataVector[objectIdx].PointData);
          break;
        }
      }
      return true;
    }

    // Group 34 Analog Input Deadband- (w #ox)
    // One variation with deadband 16bits
    // One variation with deadband 32bits
    // One variation with float per point
    private bool BuildApplicationGroup34(ProtocolDataCollection objectData, DnpAPObject apObject, int objectIdx, int maxSize)
    {
      // Deadbands have no flag byte: one 16-bit, 32-bit or float value per point.
      switch (apObject.Variation)
      {
        case 1:
        {                    
          if (!objectData.SpaceAvailable(23, maxSize))
          {
            return false;
          }
          short tempInt16 = (short)(long)apObject.PointDataVector[objectIdx].PointData;
          objectData.BuildInt16Data(tempInt16);
          break;
        }

        case 2:
        {                    
          if (!objectData.SpaceAvailable(4, maxSize))
          {
            return false;
          }
          int tempInt32 = (int)(long)apObject.PointDataVector[objectIdx].PointData;
          objectData.BuildInt32Data(tempInt32);
          break;
        }

        case 3:
        {                    
          if (!objectData.SpaceAvailable(4, maxSize))
          {
            return false;
          }
          // Variation 3 narrows the stored double to a 32-bit float.
          float tempInt32 = (float)(double)apObject.PointDataVector[objectIdx].PointData;
          objectData.BuildFloatingPoint32Data(tempInt32);
          break;
        }
      }
      return true;
    }

    // Group 40 Analog Output Status-
    // Four variations with 32 or 16 bits of information w/ flags per point (for output status)
    // Two variations with floating point w/ flags per point
    private bool BuildApplicationGroup40(ProtocolDataCollection objectData, DnpAPObject apObject, int objectIdx, int maxSize)
    {
      // Output status: a flag byte followed by an int32, int16, float or double value.
      int tempInt32;
      byte tempFlags;
      short tempInt16;
      switch (apObject.Variation)
      {
        case 1: 
        {                    
          if (!objectData.SpaceAvailable(5, maxSize))
          {
            return false;
          }
          tempInt32 = (int)(long)apObject.PointDataVector[objectIdx].PointData;
          tempFlags = (byte)apObject.PointDataVector[objectIdx].PointData.DataQuality;
          objectData.BuildUInt8Data(tempFlags);
          objectData.BuildInt32Data(tempInt32);
          break;
        }
        case 2: 
        {                    
          if (!objectData.SpaceAvailable(3, maxSize))
          {
            return false;
          }
          tempInt16 =  (short)(long)apObject.PointDataVector[objectIdx].PointData;
          tempFlags = (byte)apObject.PointDataVector[objectIdx].PointData.DataQuality; 
          objectData.BuildUInt8Data(tempFlags);
          objectData.BuildInt16Data(tempInt16);
          break;
        }
        case 3:
        {                    
          if (!objectData.SpaceAvailable(5, maxSize))
          {
            return false;
          }
          float tempFloat = (float)(double)apObject.PointDataVector[objectIdx].PointData;
          tempFlags = (byte)apObject.PointDataVector[objectIdx].PointData.DataQuality; 
          objectData.BuildUInt8Data(tempFlags);
          objectData.BuildFloatingPoint32Data(tempFloat);
          break;
        }
        case 4:
        {                    
          if (!objectData.SpaceAvailable(9, maxSize))
          {
            return false;
          }
          double tempFloat = (double)apObject.PointDataVector[objectIdx].PointData;
          tempFlags = (byte)apObject.PointDataVector[objectIdx].PointData.DataQuality; 
          objectData.BuildUInt8Data(tempFlags);
          objectData.BuildFloatingPoint64Data(tempFloat);
          break;
        }
      }
      return true;
    }

    // Group 41 Analog Output Block- (w #ox)
    // Four variations with 32 or 16 bits of information w/ flags per point
    // Two variations with floating point w/ flags per point
    private bool BuildApplicationGroup41(ProtocolDataCollection objectData, DnpAPObject apObject, int objectIdx, int maxSize)
    {
      // Analog output block: the value comes first and the status byte from the point's relay
      // control follows. This is the reverse of the flags-first layouts above.
      DnpRelayControl control = apObject.PointDataVector[objectIdx].PointRelayControl;
      switch (apObject.Variation)
      {
        case 1: 
        {                    
          if (!objectData.SpaceAvailable(5, maxSize))
          {
            return false;
          }
          int tempInt32 = (int)(long)apObject.PointDataVector[objectIdx].PointData;
          objectData.BuildInt32Data(tempInt32);
          // The status is the control's Status cast to one byte.
          objectData.BuildUInt8Data((byte)control.Status);
          break;
        }
        case 2: 
        {                    
          if (!objectData.SpaceAvailable(3, maxSize))
          {
            return false;
          }
          short tempInt16 =  (short)(long)apObject.PointDataVector[objectIdx].PointData;
          objectData.BuildInt16Data(tempInt16);
          objectData.BuildUInt8Data((byte)control.Status);
          break;
        }
        case 3:
        {                    
          if (!objectData.SpaceAvailable(5, maxSize))
          {
            return false;
          }
          float tempFloat = (float)(double)apObject.PointDataVector[objectIdx].PointData;
          objectData.BuildFloatingPoint32Data(tempFloat);
          objectData.BuildUInt8Data((byte)control.Status);
          break;
        }
        case 4:
        {                    
          if (!objectData.SpaceAvailable(9, maxSize))
          {
            return false;
          }
          double tempFloat = (double)apObject.PointDataVector[objectIdx].PointData;
          objectData.BuildFloatingPoint64Data(tempFloat);
          objectData.BuildUInt8Data((byte)control.Status);
          break;
        }
      }
      return true;
    }

    // Group 42 Analog Output Event-
    // Eight variations with 32 or 16 bits of information w/ flags w/ or w/o time per point (for output)
    // Two variations with floating point w/ flags w/ or w/o time per point
    private bool BuildApplicationGroup42(ProtocolDataCollection objectData, DnpAPObject apObject, int objectIdx, int maxSize)
    {
      // Output events: 1-2 without time, 3-4 with time, 5-6 float or double, 7-8 float or double
      // with time.
      int tempInt32;
      byte tempFlags;
      short tempInt16;
      switch (apObject.Variation)
      {
        case 1: 
        {                    
          if (!objectData.SpaceAvailable(5, maxSize))
          {
            return false;
          }
          tempInt32 = (int)(long)apObject.PointDataVector[objectIdx].PointData;
          tempFlags = (byte)apObject.PointDataVector[objectIdx].PointData.DataQuality; 
          objectData.BuildUInt8Data(tempFlags);
          objectData.BuildInt32Data(tempInt32);
          break;
        }
        case 2: 
        {                    
          if (!objectData.SpaceAvailable(3, maxSize))
          {
            return false;
          }
          tempInt16 =  (short)(long)apObject.PointDataVector[objectIdx].PointData;
          tempFlags = (byte)apObject.PointDataVector[objectIdx].PointData.DataQuality; 
          objectData.BuildUInt8Data(tempFlags);
          objectData.BuildInt16Data(tempInt16);
          break;
        }
        case 3:
        {                    
          if (!objectData.SpaceAvailable(11, maxSize))
          {
            return false;
          }
          tempInt32 = (int)(long)apObject.PointDataVector[objectIdx].PointData;
          tempFlags = (byte)apObject.PointDataVector[objectIdx].PointData.DataQuality; 
          objectData.BuildUInt8Data(tempFlags);
          objectData.BuildInt32Data(tempInt32);
          BuildApplicationDateTime(objectData,apObject.PointDataVector[objectIdx].PointData);
          break;
        }
        case 4:
        {                    
          if (!objectData.SpaceAvailable(9, maxSize))
          {
            return false;
          }
          tempInt16 =  (short)(long)apObject.PointDataVector[objectIdx].PointData;
          tempFlags = (byte)apObject.PointDataVector[objectIdx].PointData.DataQuality; 
          objectData.BuildUInt8Data(tempFlags);
          objectData.BuildInt16Data(tempInt16);
          BuildApplicationDateTime(objectData, apObject.PointDataVector[objectIdx].PointData);
          break;
        }
        case 5:
        {                    
          if (!objectData.SpaceAvailable(5, maxSize))
          {
            return false;
          }
          float tempFloat = (float)(double)apObject.PointDataVector[objectIdx].PointData;
          tempFlags = (byte)apObject.PointDataVector[objectIdx].PointData.DataQuality; 
          objectData.BuildUInt8Data(tempFlags);
          objectData.BuildFloatingPoint32Data(tempFloat);
          break;
        }
        case 6:
        {                    
          if (!objectData.SpaceAvailable(9, maxSize))
          {
            return false;
          }
          double tempFloat = (double)apObject.PointDataVector[objectIdx].PointData;
          tempFlags = (byte)apObject.PointDataVector[objectIdx].PointData.DataQuality; 
          objectData.BuildUInt8Data(tempFlags);
          objectData.BuildFloatingPoint64Data(tempFloat);
          break;
        }
        case 7:
        {                    
          if (!objectData.SpaceAvailable(11, maxSize))
          {
            return false;
          }
          float tempFloat = (float)(double)apObject.PointDataVector[objectIdx].PointData;
          tempFlags = (byte)apObject.PointDataVector[objectIdx].PointData.DataQuality; 
          objectData.BuildUInt8Data(tempFlags);
          objectData.BuildFloatingPoint32Data(tempFloat);
          BuildApplicationDateTime(objectData, apObject.PointDataVector[objectIdx].PointData);
          break;
        }
        case 8:
        {                    
          if (!objectData.SpaceAvailable(15, maxSize))
          {
            return false;
          }
          double tempFloat = (double)apObject.PointDataVector[objectIdx].PointData;
          tempFlags = (byte)apObject.PointDataVector[objectIdx].PointData.DataQuality; 
          objectData.BuildUInt8Data(tempFlags);
          objectData.BuildFloatingPoint64Data(tempFloat);
          BuildApplicationDateTime(objectData, apObject.PointDataVector[objectIdx].PointData);
          break;
        }
      }
      return true;
    }

    // Group 43 Analog Output Event-
    // Eight variations with 32 or 16 bits of information w/ flags w/ or w/o time per point (for block)
    // Two variations with floating point w/ flags w/ or w/o time per point
    private bool BuildApplicationGroup43(ProtocolDataCollection objectData, DnpAPObject apObject, int objectIdx, int maxSize)
    {
      // Same layouts and sizes as group 42.
      int tempInt32;
      byte tempFlags;
      short tempInt16;
      switch (apObject.Variation)
      {
        case 1: 
        {                    
          if (!objectData.SpaceAvailable(5, maxSize))
          {
            return false;
          }
          tempInt32 = (int)(long)apObject.PointDataVector[objectIdx].PointData;
          tempFlags = (byte)apObject.PointDataVector[objectIdx].PointData.DataQuality; 
          objectData.BuildUInt8Data(tempFlags);
          objectData.BuildInt32Data(tempInt32);
          break;
        }
        case 2: 
        {                    
          if (!objectData.SpaceAvailable(3, maxSize))
          {
            return false;
          }
          tempInt16 =  (short)(long)apObject.PointDataVector[objectIdx].PointData;
          tempFlags = (byte)apObject.PointDataVector[objectIdx].PointData.DataQuality; 
          objectData.BuildUInt8Data(tempFlags);
          objectData.BuildInt16Data(tempInt16);
          break;
        }
        case 3:
        {                    
          if (!objectData.SpaceAvailable(11, maxSize))
          {
            return false;
          }
          tempInt32 = (int)(long)apObject.PointDataVector[objectIdx].PointData;
          tempFlags = (byte)apObject.PointDataVector[objectIdx].PointData.DataQuality; 
          objectData.BuildUInt8Data(tempFlags);
          objectData.BuildInt32Data(tempInt32);
          BuildApplicationDateTime(objectData,apObject.PointDataVector[objectIdx].PointData);
          break;
        }
        case 4:
        {                    
          if (!objectData.SpaceAvailable(9, maxSize))
          {
            return false;
          }
          tempInt16 =  (short)(long)apObject.PointDataVector[objectIdx].PointData;
          tempFlags = (byte)apObject.PointDataVector[objectIdx].PointData.DataQuality; 
          objectData.BuildUInt8Data(tempFlags);
          objectData.BuildInt16Data(tempInt16);
          BuildApplicationDateTime(objectData, apObject.PointDataVector[objectIdx].PointData);
          break;
        }
        case 5:
        {                    
          if (!objectData.SpaceAvailable(5, maxSize))
          {
            return false;
          }
          float tempFloat = (float)(double)apObject.PointDataVector[objectIdx].PointData;
          tempFlags = (byte)apObject.PointDataVector[objectIdx].PointData.DataQuality; 
          objectData.BuildUInt8Data(tempFlags);
          objectData.BuildFloatingPoint32Data(tempFloat);
          break;
        }
        case 6:
        {                    
          if (!objectData.SpaceAvailable(9, maxSize))
          {
            return false;
          }
          double tempFloat = (double)apObject.PointDataVector[objectIdx].PointData;
          tempFlags = (byte)apObject.PointDataVector[objectIdx].PointData.DataQuality; 
          objectData.BuildUInt8Data(tempFlags);
          objectData.BuildFloatingPoint64Data(tempFloat);
          break;
        }
        case 7:
        {                    
          if (!objectData.SpaceAvailable(11, maxSize))
          {
            return false;
          }
          float tempFloat = (float)(double)apObject.PointDataVector[objectIdx].PointData;
          tempFlags = (byte)apObject.PointDataVector[objectIdx].PointData.DataQuality; 
          objectData.BuildUInt8Data(tempFlags);
          objectData.BuildFloatingPoint32Data(tempFloat);
          BuildApplicationDateTime(objectData, apObject.PointDataVector[objectIdx].PointData);
          break;
        }
        case 8:
        {                    
          if (!objectData.SpaceAvailable(15, maxSize))
          {
            return false;
          }
          double tempFloat = (double)apObject.PointDataVector[objectIdx].PointData;
          tempFlags = (byte)apObject.PointDataVector[objectIdx].PointData.DataQuality; 
          objectData.BuildUInt8Data(tempFlags);
          objectData.BuildFloatingPoint64Data(tempFloat);
          BuildApplicationDateTime(objectData, apObject.PointDataVector[objectIdx].PointData);
          break;
        }
      }
      return true;
    }

    // Group 50 Time and Date-
    // One variation with time and date
    private bool BuildApplicationGroup50(ProtocolDataCollection objectData, DnpAPObject apObject, int objectIdx, int maxSize)
    {
      // Variations 1 and 3 write a 6-byte time. Variation 2 writes the time followed by a 32-bit
      // value taken from the point.
      switch (apObject.Variation)
      {
        case 1:
        case 3:
        {                    
          if (!objectData.SpaceAvailable(6, maxSize))
          {
            return false;
          }
          BuildApplicationDateTime(objectData, apObject.PointDataVector[objectIdx].PointData);
          break;
        }
        case 2:
        {                    
          if (!objectData.SpaceAvailable(10, maxSize))
          {
            return false;
          }
          // The 32-bit value comes from the point value itself, truncated through ulong.
          uint tempInt32 = (uint)(ulong)apObject.PointDataVector[objectIdx].PointData;
          BuildApplicationDateTime(objectData, apObject.PointDataVector[objectIdx].PointData);
          objectData.BuildUInt32Data(tempInt32);
          break;
        }
      }
      return true;
    }

    // Group 51 Time and Date CTO-
    // One variation with time and date CTO
    // Two variations with Unsynch´d time and date CTO
    // Reference time in UTC-Dnp-3-Time
    private bool BuildApplicationGroup51(ProtocolDataCollection objectData, DnpAPObject apObject, int objectIdx, int maxSize)
    {
      // Writes the CTO time and records it in CommonTime. The relative-time variations of groups 2
      // and 4 subtract from it, so this object must be built before those events.
      switch (apObject.Variation)
      {
        case 1: 
        case 2:
        {                    
          if (!objectData.SpaceAvailable(6, maxSize))
          {
            return false;
          }
          if(apObject.PointDataVector[objectIdx].PointData.IsTimestampValid())
          {
            CommonTime = apObject.PointDataVector[objectIdx].PointData.Timestamp.DateTime;
          }
          else
          {
            // Without a valid timestamp CommonTime falls back to the VelroNex time.
            // BuildApplicationDateTime creates its own VelroNex for the bytes, so the two values
            // are taken separately.
            CommonTime = new VelroNex(BuildUtcDateTime).DateTime;
          }          
          BuildApplicationDateTime(objectData,apObject.PointDataVector[objectIdx].PointData);
          break;
        }
      }
      return true;
    }

    // Group 52 Time delay-
    // Two variations of time-delay data
    // Coarse is in seconds
    // Fine is in ms
    private bool BuildApplicationGroup52(ProtocolDataCollection objectData, DnpAPObject apObject, int objectIdx, int maxSize)
    {
      // Both variations write the delay as the low 16 bits of the point value.
      switch (apObject.Variation)
      {
        case 1: 
        case 2:
        {                    
          if (!objectData.SpaceAvailable(10, maxSize))
          {
            return false;
          }
          ushort tempUint16 = (ushort)(ulong)apObject.PointDataVector[objectIdx].PointData;
          objectData.BuildUInt16Data(tempUint16);
          break;
        }
      }
      return true;
    }

    // Group70:            
    private bool BuildApplicationGroup70(ProtocolDataCollection objectData, DnpAPObject apObject, int objectIdx, int maxSize)
    {
      // Variation 1: File Identifier
      // Variation 2: Authentication
      // Variation 3: File Command
      // Variation 4: File Command Status
      // Variation 5: File Transport
      // Variation 6: File Transport Status
      // Variation 7: File Descriptor
      // Variation 8: Special Path Identifier                  
      ByteVector byteVector;
      DnpFileOperations fileOp;
      switch (apObject.Variation)
      {
        case 1:
        {                    
          if (!objectData.SpaceAvailable(34, maxSize))
          {
            return false;
          }
          // Variation 1 copies the prepared bytes as they are; the room check reserves 34 bytes
          // whatever their count.
          byteVector = (ByteVector)(apObject.PointDataVector)[objectIdx].PointData;
          objectData.BuildByteVectorData(byteVector);
          break;
        }
        case 2:
        {                    
          fileOp = (apObject.PointDataVector)[objectIdx].PointFileOperations;
          // Room is the 12-byte fixed part plus the character counts of both strings.
          if (!objectData.SpaceAvailable(12 + fileOp.UserName.Length + fileOp.Password.Length, maxSize))
          {
            return false;
          }
          // The fixed header is 12 bytes: name offset, name size, password offset and password
          // size at 2 bytes each, then a 4-byte key. The strings follow at those offsets. A
          // 2-character name and 4-character password give offsets 12 and 14.
          objectData.BuildUInt16Data((ushort)12);
          objectData.BuildUInt16Data((ushort)fileOp.UserName.Length);
          objectData.BuildUInt16Data((ushort)(12 + fileOp.UserName.Length));
          objectData.BuildUInt16Data((ushort)fileOp.Password.Length);
          objectData.BuildUInt32Data(fileOp.AuthenticationKey);
          if (fileOp.UserName.Length > 0)
          {
            objectData.BuildStringData(fileOp.UserName);
          }
          if (fileOp.Password.Length > 0)
          {
            objectData.BuildStringData(fileOp.Password);
          }
          break;
        }
        case 3:
        {                    
          fileOp = (apObject.PointDataVector)[objectIdx].PointFileOperations;
          if (!objectData.SpaceAvailable(26 + fileOp.RemoteFileName.Length, maxSize))
          {
            return false;
          }
          // The fixed part is 26 bytes: offset 2, name size 2, time 6, permissions 2, key 4, file
          // size 4, mode 2, block size 2, request id 2. The file name starts right after it, at
          // the offset written first.
          objectData.BuildUInt16Data((ushort)26);
          objectData.BuildUInt16Data((ushort)fileOp.RemoteFileName.Length);
          objectData.BuildDateTimeData(fileOp.TimeOfCreation);
          objectData.BuildUInt16Data((ushort)fileOp.Permissions);
          objectData.BuildUInt32Data(fileOp.AuthenticationKey);
          objectData.BuildUInt32Data(fileOp.FileSize);
          objectData.BuildUInt16Data((ushort)fileOp.OperationalMode);
          objectData.BuildUInt16Data(fileOp.MaxBlockSize);
          objectData.BuildUInt16Data(fileOp.RequestId);
          if (fileOp.RemoteFileName.Length > 0)
          {
            objectData.BuildStringData(fileOp.RemoteFileName);
          }
          break;
        }
        case 4:
        {                    
          fileOp = (apObject.PointDataVector)[objectIdx].PointFileOperations;
          if (!objectData.SpaceAvailable(13 + fileOp.OptionalText.Length, maxSize))
          {
            return false;
          }
          // Status layout: handle 4, file size 4, block size 2, request id 2 and status 1, making
          // 13 bytes before the optional text.
          objectData.BuildUInt32Data(fileOp.FileHandle);
          objectData.BuildUInt32Data(fileOp.FileSize);
          objectData.BuildUInt16Data(fileOp.MaxBlockSize);
          objectData.BuildUInt16Data(fileOp.RequestId);
          objectData.BuildUInt8Data((byte)fileOp.StatusCode);
          if (fileOp.OptionalText.Length > 0)
          {
            objectData.BuildStringData(fileOp.OptionalText);
          }
          break;
        }
        case 5:
        {                    
          fileOp = (apObject.PointDataVector)[objectIdx].PointFileOperations;
          if (!objectData.SpaceAvailable(8 + fileOp.FileData.Items.Count, maxSize))
          {
            return false;
          }
          // Handle and block number come first; the block's data bytes follow only when there are
          // any.
          objectData.BuildUInt32Data(fileOp.FileHandle);
          objectData.BuildUInt32Data(fileOp.BlockNumber);
          if (fileOp.FileData.Items.Count > 0)
          {
            objectData.BuildByteVectorData(fileOp.FileData);
          }
          break;
        }
        case 6:
        {                    
          fileOp = (apObject.PointDataVector)[objectIdx].PointFileOperations;
          if (!objectData.SpaceAvailable(9 + fileOp.OptionalText.Length, maxSize))
          {
            return false;
          }
          // Handle 4, block number 4 and status 1, making 9 bytes before the optional text.
          objectData.BuildUInt32Data(fileOp.FileHandle);
          objectData.BuildUInt32Data(fileOp.BlockNumber);
          objectData.BuildUInt8Data((byte)fileOp.StatusCode);
          if (fileOp.OptionalText.Length > 0)
          {
            objectData.BuildStringData(fileOp.OptionalText);
          }
          break;
        }
        case 7:
        {                    
          fileOp = (apObject.PointDataVector)[objectIdx].PointFileOperations;
          if (!objectData.SpaceAvailable(20 + fileOp.RemoteFileName.Length, maxSize))
          {
            return false;
          }
          // Descriptor: offset, name size and type at 2 bytes each, size 4, time 6, permissions 2,
          // request id 2, making 20 bytes; the name follows.
          objectData.BuildUInt16Data((ushort)20);
          objectData.BuildUInt16Data((ushort)fileOp.RemoteFileName.Length);
          objectData.BuildUInt16Data((ushort)fileOp.FileType);
          objectData.BuildUInt32Data(fileOp.FileSize);
          objectData.BuildDateTimeData(fileOp.TimeOfCreation);
          objectData.BuildUInt16Data((ushort)fileOp.Permissions);
          objectData.BuildUInt16Data(fileOp.RequestId);
          if (fileOp.RemoteFileName.Length > 0)
          {
            objectData.BuildStringData(fileOp.RemoteFileName);
          }
          break;
        }
        case 8:
        {                    
          fileOp = (apObject.PointDataVector)[objectIdx].PointFileOperations;
          // Only the specification string is written, with no length or offset field in front of
          // it.
          if (!objectData.SpaceAvailable(fileOp.FileSpecification.Length, maxSize))
          {
            return false;
          }
          if (fileOp.FileSpecification.Length > 0)
          {
            objectData.BuildStringData(fileOp.FileSpecification);
          }
          break;
        }
      }
      return true;
    }

    // Group 80 Application Layer IIN Flags- (w #ox)  
    // One variation with 1 bit of information per point
    // Objects in this group must not be counted as to how many are specified in a read request with a start/stop range in its object header.
    private bool BuildApplicationGroup80(ProtocolDataCollection objectData, DnpAPObject apObject, ref int objectIdx, int maxSize)
    {
      // Internal indication bits are packed eight per byte under range addressing, as in group 1
      // variation 1.
      uint pointsNumber = (uint)Math.Min(8u, NumberPoints(apObject) - (uint)objectIdx);
      if (apObject.Qualifier.PrefixCode != ObjectPrefixCode.Index0)
      {
        pointsNumber = 1;
      }
      byte tempValue;
      switch (apObject.Variation)
      {
        case 1:
        {                    
          if (!objectData.SpaceAvailable(1, maxSize))
          {
            return false;
          }
          tempValue = 0;
          for (int bitPosition = 0; bitPosition < pointsNumber; bitPosition++)
          {
            // Bit i takes the low bit of point objectIdx + i.
            tempValue |= (byte)((0x1 & (long)apObject.PointDataVector[objectIdx++].PointData) << bitPosition);
          }
          objectData.BuildUInt8Data(tempValue);
          // Leaves objectIdx on the last packed bit so the caller's increment starts the next
          // byte.
          objectIdx--;
          break;
        }
      }
      return true;
    }

    // Group 81 Fill Data-  (w #ox bit string))
    // One variation bit string, 24 bits in size, per point
    private bool BuildApplicationGroup81(ProtocolDataCollection objectData, DnpAPObject apObject, int objectIdx, int maxSize)
    {
      switch (apObject.Variation)
      {
        case 1:
        {                    
          if (!objectData.SpaceAvailable(3, maxSize))
          {
            return false;
          }
          // Only the low 3 bytes of the point value are written, so 0x01_23_45_67 goes out as its
          // lower three bytes.
          uint tempValue = (uint)(ulong)apObject.PointDataVector[objectIdx].PointData;
          objectData.BuildData((ulong)tempValue, 3);
          break;
        }
      }
      return true;
    }

    // Group 82 Device Profile- 
    // One variation of bit string
    private bool BuildApplicationGroup82(ProtocolDataCollection objectData, DnpAPObject apObject, int objectIdx, int maxSize)
    {
      switch (apObject.Variation)
      {
        case 1:
        {
          // The profile is a prepared byte vector copied unchanged; room is checked against its
          // count.
          ByteVector byteVector = (ByteVector)apObject.PointDataVector[objectIdx].PointData;
          if (!objectData.SpaceAvailable(byteVector.Items.Count, maxSize))
          {
            return false;
          }
          objectData.BuildByteVectorData(byteVector);
          break;
        }
      }
      return true;
    }

    // Group 83 Private Registration Object-
    // One variation of Private
    private bool BuildApplicationGroup83(ProtocolDataCollection objectData, DnpAPObject apObject, int objectIdx, int maxSize)
    {
      switch (apObject.Variation)
      {
        case 1:
        {
          // Copied as prepared, with the same room check on the byte count.
          ByteVector byteVector = (ByteVector)apObject.PointDataVector[objectIdx].PointData;
          if (!objectData.SpaceAvailable(byteVector.Items.Count, maxSize))
          {
            return false;
          }
          objectData.BuildByteVectorData(byteVector);
          break;
        }
      }
      return true;
    }

    // Group 85 Data Sets-
    // One variation of Data set prototype
    // Two variations of Data set descriptor
    private bool BuildApplicationGroup85(ProtocolDataCollection objectData, DnpAPObject apObject, int objectIdx, int maxSize)
    {
      switch (apObject.Variation)
      {
        case 1:
        {
          // The prototype arrives already encoded and is appended as is.
          ByteVector byteVector = (ByteVector)apObject.PointDataVector[objectIdx].PointData;
          if (!objectData.SpaceAvailable(byteVector.Items.Count, maxSize))
          {
            return false;
          }
          objectData.BuildByteVectorData(byteVector);
          break;
        }
      }
      return true;
    }

    // Group 86 Data Sets Event-
    // Three variations of Octet string
    // Two variations of Event flags 
    private bool BuildApplicationGroup86(ProtocolDataCollection objectData, DnpAPObject apObject, int objectIdx, int maxSize)
    {
      switch (apObject.Variation)
      {
        case 1:
        case 3:
        {
          // Variations 1 and 3 copy prepared bytes unchanged.
          ByteVector byteVector = (ByteVector)apObject.PointDataVector[objectIdx].PointData;
          if (!objectData.SpaceAvailable(byteVector.Items.Count, maxSize))
          {
            return false;
          }
          objectData.BuildByteVectorData(byteVector);
          break;
        }
        case 2:
        {
          if (!objectData.SpaceAvailable(1, maxSize))
          {
            return false;
          }
          // Variation 2 is a single byte from the low bits of the point value.
          byte tempData = (byte)(ulong)apObject.PointDataVector[objectIdx].PointData;
          objectData.BuildUInt8Data(tempData);
          break;
        }
      }
      return true;
    }

    // Group 87 Data Set Events-
    // One variation Octet string
    private bool BuildApplicationGroup87(ProtocolDataCollection objectData, DnpAPObject apObject, int objectIdx, int maxSize)
    {
      switch (apObject.Variation)
      {
        case 1:
        {
          // Appends the prepared bytes; room is checked against their count.
          ByteVector byteVector = (ByteVector)apObject.PointDataVector[objectIdx].PointData;
          if (!objectData.SpaceAvailable(byteVector.Items.Count, maxSize))
          {
            return false;
          }
          objectData.BuildByteVectorData(byteVector);
          break;
        }
      }
      return true;
    }

    // Group 88 Data Set Snapshot-
    // One variation Octet string
    private bool BuildApplicationGroup88(ProtocolDataCollection objectData, DnpAPObject apObject, int objectIdx, int maxSize)
    {
      switch (apObject.Variation)
      {
        case 1:
        {
          // Appends the prepared bytes; room is checked against their count.
          ByteVector byteVector = (ByteVector)apObject.PointDataVector[objectIdx].PointData;
          if (!objectData.SpaceAvailable(byteVector.Items.Count, maxSize))
          {
            return false;
          }
          objectData.BuildByteVectorData(byteVector);
          break;
        }
      }
      return true;
    }

    // group 100 Floating point short

        //- (w #bx )
        //- (w #ox )
        //- (r #bx )
        // All Variations are allowed for reading.
    private bool BuildApplicationGroup100(ProtocolDataCollection objectData, DnpAPObject apObject, int objectIdx, int maxSize)
    {
      switch (apObject.Variation)
      {
        case 1:
        {                    
          if (!objectData.SpaceAvailable(6, maxSize))
          {
            return false;
          }
          float tempFloat = (float)(double)apObject.PointDataVector[objectIdx].PointData;
          // Only the low 16 bits of DataQuality go out, before the 32-bit float.
          ushort tempFlags = (ushort)apObject.PointDataVector[objectIdx].PointData.DataQuality;
          objectData.BuildUInt16Data(tempFlags);
          objectData.BuildFloatingPoint32Data(tempFloat);
          break;
        }
        case 2:
        {                    
          if (!objectData.SpaceAvailable(11, maxSize))
          {
            return false;
          }
          double tempDouble = (double)apObject.PointDataVector[objectIdx].PointData;
          // Variation 2 writes 16-bit flags followed by the 64-bit double.
          ushort tempFlags = (ushort)apObject.PointDataVector[objectIdx].PointData.DataQuality; 
          objectData.BuildUInt16Data(tempFlags);
          objectData.BuildFloatingPoint64Data(tempDouble);
          break;
        }
      }
      return true;
    }

    // Group 101 Binary-coded decimal integer

        //- w #ox
        //- r #o or #b data )
        //All Variations are allowed for reading.
    private bool BuildApplicationGroup101(ProtocolDataCollection objectData, DnpAPObject apObject, int objectIdx, int maxSize)
    {
      switch (apObject.Variation)
      {
        case 1:
        {                    
          if (!objectData.SpaceAvailable(2, maxSize))
          {
            return false;
          }
          // ConvertToBcd encodes the value as binary-coded decimal at the given byte width (2, 4
          // or 8), matching the field written next.
          ushort tempUint16 = (ushort)ProtocolDataCollection.ConvertToBcd((ulong)apObject.PointDataVector[objectIdx].PointData,2);
          objectData.BuildUInt16Data(tempUint16);
          break;
        }
        case 2:
        {                    
          if (!objectData.SpaceAvailable(4, maxSize))
          {
            return false;
          }
          uint tempUint32 = (uint)ProtocolDataCollection.ConvertToBcd((ulong)apObject.PointDataVector[objectIdx].PointData,4);
          objectData.BuildUInt32Data(tempUint32);
          break;
        }
        case 3:
        {                    
          if (!objectData.SpaceAvailable(8, maxSize))
          {
            return false;
          }
          // Variation 3 keeps the full 8-byte BCD result and writes it as 64 bits.
          ulong tempUint32 = ProtocolDataCollection.ConvertToBcd((ulong)apObject.PointDataVector[objectIdx].PointData,8);
          objectData.BuildUInt64Data(tempUint32);
          break;
        }
      }
      return true;
    }

        // Group 102 Unsigned Integer-

        //- w #ox
        //- r #o or #b data
    private bool BuildApplicationGroup102(ProtocolDataCollection objectData, DnpAPObject apObject, int objectIdx, int maxSize)
    {
      switch (apObject.Variation)
      {
        case 1:
        {                    
          if (!objectData.SpaceAvailable(1, maxSize))
          {
            return false;
          }
          // Only the low byte of the value is written, so 300 goes out as 44.
          byte tempUint8 = (byte)(ulong)apObject.PointDataVector[objectIdx].PointData;
          objectData.BuildUInt8Data(tempUint8);
          break;
        }
      }
      return true;
    }

    // Group110-111 Octet String-
    // One variation with Octet String of any length
    private bool BuildApplicationGroup110(ProtocolDataCollection objectData, DnpAPObject apObject, int objectIdx, int maxSize)
    {
      switch (apObject.Variation)
      {
        case 1:
        {
          // The octet string is appended without a length field; room is checked against its
          // count.
          ByteVector byteVector = (ByteVector)apObject.PointDataVector[objectIdx].PointData;
          if (!objectData.SpaceAvailable(byteVector.Items.Count, maxSize))
          {
            return false;
          }
          objectData.BuildByteVectorData(byteVector);
          break;
        }
      }
      return true;
    }

    private bool BuildApplicationGroup111(ProtocolDataCollection objectData, DnpAPObject apObject, int objectIdx, int maxSize)
    {
      switch (apObject.Variation)
      {
        case 1:
        {
          // Same as group 110: the prepared bytes are appended unchanged.
          ByteVector byteVector = (ByteVector)apObject.PointDataVector[objectIdx].PointData;
          if (!objectData.SpaceAvailable(byteVector.Items.Count, maxSize))
          {
            return false;
          }
          objectData.BuildByteVectorData(byteVector);
          break;
        }
      }
      return true;
    }

    // Group112, 113- Virtual Terminal Output/Event-  
    // One variation with Virtual Terminal Output/Event of any byte-string length
    private bool BuildApplicationGroup112(ProtocolDataCollection objectData, DnpAPObject apObject, int objectIdx, int maxSize)
    {
      switch (apObject.Variation)
      {
        case 1:
        {
          // Terminal output bytes are appended unchanged when there is room for all of them.
          ByteVector byteVector = (ByteVector)apObject.PointDataVector[objectIdx].PointData;
          if (!objectData.SpaceAvailable(byteVector.Items.Count, maxSize))
          {
            return false;
          }
          objectData.BuildByteVectorData(byteVector);
          break;
        }
      }
      return true;
    }

    private bool BuildApplicationGroup113(ProtocolDataCollection objectData, DnpAPObject apObject, int objectIdx, int maxSize)
    {
      switch (apObject.Variation)
      {
        case 1:
        {
          // Same as group 112: the whole vector or nothing.
          ByteVector byteVector = (ByteVector)apObject.PointDataVector[objectIdx].PointData;
          if (!objectData.SpaceAvailable(byteVector.Items.Count, maxSize))
          {
            return false;
          }
          objectData.BuildByteVectorData(byteVector);
          break;
        }
      }
      return true;
    }

    // Group120 Authentication
    private bool BuildApplicationGroup120(ProtocolDataCollection objectData, DnpAPObject apObject, 
      int objectIdx, int maxSize, MessageDirection direction, string rtuName, ushort rtuId, ushort sourceAddress,
      bool network, AuthenticationVersion version, ProtocolDataCollection applicationData, APControl apControl, APFunction apFunction)
    {          
      // Each variation builds one secure-authentication object. Several read or write
      // AuthenticationState and the key stores, so later variations can reuse challenge data,
      // sequence numbers and keys set by earlier ones.
      switch (apObject.Variation)
      {
        case 1:
        {
          // Room is the sequence 4, user 2, MAC algorithm 1 and reason 1 bytes, plus challenge
          // bytes sized to the key-wrap key. A 128-bit key gives 8 + 16 = 24.
          int keyWrapSize = 8 + (int)Dnp3GroupParserBuilder.KeySize(AuthenticationOptions.KeyWrapAlgorithm) / 8;
          if (!objectData.SpaceAvailable(keyWrapSize, maxSize))
          {
            return false;
          }

          // A new Dnp3SessionKey of the wrap-key size is used only as the source of the challenge
          // bytes written below; it is not stored.
          Dnp3SessionKey sk = new Dnp3SessionKey(Dnp3GroupParserBuilder.KeySize(AuthenticationOptions.KeyWrapAlgorithm));
          objectData.BuildUInt32Data(apObject.PointDataVector[objectIdx].PointAuthentication.SequenceNumber);
          objectData.BuildUInt16Data(apObject.PointDataVector[objectIdx].PointAuthentication.UserNumber);
          // The MAC algorithm code is derived from the configured HMAC algorithm, the network flag
          // and the authentication version.
          objectData.BuildUInt8Data((byte)Dnp3GroupParserBuilder.BuildMacAlgorithm(AuthenticationOptions.HmacAlgorithm, network, version));
          objectData.BuildUInt8Data(apObject.PointDataVector[objectIdx].PointAuthentication.Reason);
          objectData.BuildByteArrayData(sk.SessionKey());
          break;
        }

        case 2:
        {
          // The MAC algorithm and the stored challenge records are selected by the Uns flag of
          // apControl.
          int macSize = Dnp3GroupParserBuilder.MacSize(AuthenticationState.ChallengeMacAlgorithm(apControl.Uns), network, version);
          if (!objectData.SpaceAvailable(6 + macSize, maxSize))
          {
            return false;
          }

          // The MAC input is the challenge message that was received, followed by the fragment it
          // challenged.
          ProtocolDataCollection receivedChallenge = new ProtocolDataCollection();
          receivedChallenge.AddRange(AuthenticationState.ReceiveChallengeMessage(apControl.Uns));
          receivedChallenge.AddRange(AuthenticationState.ChallengedFragment(apControl.Uns));
          // Session key for this outstation, user and function, at the configured key size.
          Dnp3SessionKey sk = AuthenticationSymmetricKeyState.GetSessionKey(rtuId, apObject.PointDataVector[objectIdx].PointAuthentication.UserNumber,
            apFunction, Dnp3GroupParserBuilder.KeySize(AuthenticationOptions.KeyWrapAlgorithm));
          // One-shot test: the next reply uses a newly constructed key instead of the session key.
          // The flag is cleared so later replies are normal again.
          if (AuthenticationOptions.TestInvalidChallenge)
          {
            AuthenticationOptions.TestInvalidChallenge = false;
            sk = new Dnp3SessionKey(Dnp3GroupParserBuilder.KeySize(AuthenticationOptions.KeyWrapAlgorithm));
          }
          objectData.BuildUInt32Data(apObject.PointDataVector[objectIdx].PointAuthentication.SequenceNumber);
          objectData.BuildUInt16Data(apObject.PointDataVector[objectIdx].PointAuthentication.UserNumber);
          // The MAC is keyed with the session key. Its IV is built from source address, user
          // number, KeyChangeSequence and sequence number.
          objectData.BuildByteArrayData(Dnp3GroupParserBuilder.BuildMac(AuthenticationState.ChallengeMacAlgorithm(apControl.Uns),
            network, version, sk.SessionKey(), Dnp3GroupParserBuilder.BuildIv(sourceAddress,
              apObject.PointDataVector[objectIdx].PointAuthentication.UserNumber, AuthenticationState.KeyChangeSequence,
              apObject.PointDataVector[objectIdx].PointAuthentication.SequenceNumber), receivedChallenge.ToByteArray()));
          break;
        }

        case 3:
        {                    
          // Aggressive-mode request: only the sequence number and user number, 6 bytes.
          if (!objectData.SpaceAvailable(6, maxSize))
          {
            return false;
          }
          objectData.BuildUInt32Data(apObject.PointDataVector[objectIdx].PointAuthentication.SequenceNumber);
          objectData.BuildUInt16Data(apObject.PointDataVector[objectIdx].PointAuthentication.UserNumber);
          break;
        }

        case 4:
        {                    
          if (!objectData.SpaceAvailable(2, maxSize))
          {
            return false;
          }
          // Variation 4 carries only the 16-bit user number.
          objectData.BuildUInt16Data(apObject.PointDataVector[objectIdx].PointAuthentication.UserNumber);
          break;
        }

        case 5:
        {
          // The MAC length follows the HMAC algorithm carried by the point, not the configured
          // one.
          int macSize = Dnp3GroupParserBuilder.MacSize(apObject.PointDataVector[objectIdx].PointAuthentication.HmacAlgorithm, network, version);
          if (!objectData.SpaceAvailable(10 + macSize, maxSize))
          {
            return false;
          }

          // The key status decides below whether a MAC algorithm code and a MAC are sent.
          UpdateKeyStatus keyStatus = apObject.PointDataVector[objectIdx].PointAuthentication.KeyStatus;
          objectData.BuildUInt32Data(apObject.PointDataVector[objectIdx].PointAuthentication.SequenceNumber);
          objectData.BuildUInt16Data(apObject.PointDataVector[objectIdx].PointAuthentication.UserNumber);
          objectData.BuildUInt8Data((byte)apObject.PointDataVector[objectIdx].PointAuthentication.KeyWrapAlgorithm);
          objectData.BuildUInt8Data((byte)apObject.PointDataVector[objectIdx].PointAuthentication.KeyStatus);
          // The MAC algorithm byte is 0 unless the key status is OK, and only then is a MAC
          // appended after the challenge.
          objectData.BuildUInt8Data(keyStatus == UpdateKeyStatus.OK ? (byte)Dnp3GroupParserBuilder.BuildMacAlgorithm(apObject.PointDataVector[objectIdx].PointAuthentication.HmacAlgorithm, network, version) : (byte)0);
          // Challenge length, then that many fresh random bytes sized to the key-wrap key, e.g. 16
          // for a 128-bit key.
          objectData.BuildUInt16Data((ushort)((int)Dnp3GroupParserBuilder.KeySize(AuthenticationOptions.KeyWrapAlgorithm) / 8));
          objectData.BuildByteArrayData(ChallengeData((int)Dnp3GroupParserBuilder.KeySize(AuthenticationOptions.KeyWrapAlgorithm) / 8));

          if (keyStatus == UpdateKeyStatus.OK)
          {
            Dnp3SessionKey sk = AuthenticationSymmetricKeyState.GetSessionKey(rtuId, apObject.PointDataVector[objectIdx].PointAuthentication.UserNumber, apFunction, Dnp3GroupParserBuilder.KeySize(AuthenticationOptions.KeyWrapAlgorithm));
            // One-shot test: the MAC is computed with a newly constructed key, so its value
            // differs from one made with the stored session key.
            if (AuthenticationOptions.TestInvalidKeyStatus)
            {
              AuthenticationOptions.TestInvalidKeyStatus = false;
              sk = new Dnp3SessionKey(Dnp3GroupParserBuilder.KeySize(AuthenticationOptions.KeyWrapAlgorithm));
            }
            // The MAC covers AuthenticationState.SessionKeyChange. Its IV is made from source
            // address, user, sequence number and the GMAC sequence for this station type.
            objectData.BuildByteArrayData(Dnp3GroupParserBuilder.BuildMac(apObject.PointDataVector[objectIdx].PointAuthentication.HmacAlgorithm,
              network, version, sk.SessionKey(), Dnp3GroupParserBuilder.BuildIv(sourceAddress, apObject.PointDataVector[objectIdx].PointAuthentication.UserNumber, apObject.PointDataVector[objectIdx].PointAuthentication.SequenceNumber, AuthenticationState.GmacSequence(StationType)), AuthenticationState.SessionKeyChange.ToByteArray()));
          }
          break;
        }
        
        case 6:
        {                    
          // Session key change: sequence and user come first, and the wrapped key data follows;
          // this variation makes no room check.
          objectData.BuildUInt32Data(apObject.PointDataVector[objectIdx].PointAuthentication.SequenceNumber);
          objectData.BuildUInt16Data(apObject.PointDataVector[objectIdx].PointAuthentication.UserNumber);
          ProtocolDataCollection sessionKeyData = new ProtocolDataCollection();
          uint userNumber = apObject.PointDataVector[objectIdx].PointAuthentication.UserNumber;
          Dnp3KeyState keyState = AuthenticationSymmetricKeyState.GetKeyState(rtuId, userNumber);
          if (keyState != null)
          {
            // New control and monitor session keys are created and stored in the key state before
            // they are sent. This replaces the keys in use for this outstation and user. When no
            // key state exists, the key length and keys are left out of the plain data.
            keyState.ControlSessionKey = new Dnp3SessionKey(Dnp3GroupParserBuilder.KeySize(AuthenticationOptions.KeyWrapAlgorithm));
            keyState.MonitorSessionKey = new Dnp3SessionKey(Dnp3GroupParserBuilder.KeySize(AuthenticationOptions.KeyWrapAlgorithm));
            // Plain data to be wrapped: key length in bytes, control key, monitor key, the session
            // key status, then zero padding.
            sessionKeyData.BuildUInt16Data((ushort)((int)Dnp3GroupParserBuilder.KeySize(AuthenticationOptions.KeyWrapAlgorithm) / 8));
            sessionKeyData.BuildByteArrayData(keyState.ControlSessionKey.SessionKey());
            sessionKeyData.BuildByteArrayData(keyState.MonitorSessionKey.SessionKey());
          }
          // A clone is changed by the test below, so the stored status stays unchanged.
          ProtocolDataCollection userKeyStatus = (ProtocolDataCollection)AuthenticationState.SessionKeyStatus.Clone();
          if (AuthenticationOptions.TestInvalidSessionKeyKeyStatus)
          {
            for (int i = 0; i < userKeyStatus.Count; i++)
            {
              // Test corruption: each word is XORed with 0xA5 once, and the flag is cleared
              // afterwards.
              userKeyStatus[i].WordData ^= 0xA5;
            }
            AuthenticationOptions.TestInvalidSessionKeyKeyStatus = false;
          }
          sessionKeyData.BuildByteArrayData(userKeyStatus.ToByteArray());
          // Pads with zeros to the next multiple of 8, since AES key wrap works on 64-bit blocks.
          // A length already divisible by 8 still gets 8 bytes: 37 bytes get 3 and 40 bytes get 8.
          sessionKeyData.BuildData(0, 8 - sessionKeyData.Count % 8);
          if (AuthenticationSymmetricKeyState != null)
          {
            // The key state is fetched again for its update key, which becomes the wrapping key.
            keyState = AuthenticationSymmetricKeyState.GetKeyState(rtuId, userNumber);
            if (keyState != null)
            {
              Dnp3UpdateKey updateKey = keyState.UpdateKey;
              // One-shot test: wraps with a newly made update key instead of the stored one.
              if (AuthenticationOptions.TestInvalidSessionKeyHMAC)
              {
                AuthenticationOptions.TestInvalidSessionKeyHMAC = false;
                updateKey = new Dnp3UpdateKey(rtuName, rtuId, userNumber, Dnp3GroupParserBuilder.KeySize(AuthenticationOptions.KeyWrapAlgorithm));
              }
              // The update key is decrypted from storage and becomes the AES key-wrap key.
              AesKeyWrap keyWrap = new AesKeyWrap(updateKey.DecryptUpdateKey());
              // Without a usable key the wrapped data is left out, and the object ends after the
              // user number.
              if (keyWrap.Key() != null)
              {
                objectData.BuildByteArrayData(keyWrap.KeyWrap(sessionKeyData.ToByteArray()));
              }
            }
          }
          break;
        }
        
        case 7:
        {                    
          if (!objectData.SpaceAvailable(13, maxSize))
          {
            return false;
          }
          // Error object: sequence, user, association id and reason, a 6-byte time, then the point
          // value as text.
          objectData.BuildUInt32Data(apObject.PointDataVector[objectIdx].PointAuthentication.SequenceNumber);
          objectData.BuildUInt16Data(apObject.PointDataVector[objectIdx].PointAuthentication.UserNumber);
          objectData.BuildUInt16Data(apObject.PointDataVector[objectIdx].PointAuthentication.AssociationId);
          objectData.BuildUInt8Data(apObject.PointDataVector[objectIdx].PointAuthentication.Reason);
          // The time comes from the point whenever a timestamp object exists. Otherwise
          // DateTime.Now is used, which is local time whatever BuildUtcDateTime says.
          if(apObject.PointDataVector[objectIdx].PointData.Timestamp != null)
          {
            objectData.BuildDateTimeData(apObject.PointDataVector[objectIdx].PointData.Timestamp.DateTime);
          }
          else
          {
            objectData.BuildDateTimeData(DateTime.Now);
          }
          
          // The text runs to the end of the object with no length field in front of it.
          objectData.BuildStringData((string)apObject.PointDataVector[objectIdx].PointData);
          break;
        }
        
        case 8:
        {                    
          // Certificate object: key change method and certificate type bytes, then the certificate
          // bytes.
          if (!objectData.SpaceAvailable(2 + apObject.PointDataVector[objectIdx].PointAuthentication.UserRoleInfo.Certificate.Items.Count, maxSize))
          {
            return false;
          }
          CertificateType certificateType = apObject.PointDataVector[objectIdx].PointAuthentication.UserRoleInfo.CertificateType;
          objectData.BuildUInt8Data((byte)apObject.PointDataVector[objectIdx].PointAuthentication.KeyChangeMethod);
          objectData.BuildUInt8Data((byte)certificateType);
          // An empty certificate is created on demand from the CA key and the user's key. It is
          // stored back on UserRoleInfo, so later builds reuse it.
          if (apObject.PointDataVector[objectIdx].PointAuthentication.UserRoleInfo.Certificate.Items.Count == 0)
          {
            // The user role info takes the current status change sequence before the certificate
            // is made from it.
            apObject.PointDataVector[objectIdx].PointAuthentication.UserRoleInfo.Sequence = (int)AuthenticationState.StatusChangeSequence;
            // The user name is decoded as UTF-8 to find the user's key.
            string userName = Encoding.UTF8.GetString(apObject.PointDataVector[objectIdx].PointAuthentication.UserRoleInfo.Name.Items.ToArray());
            using (CngKey certificationAuthorityKey = Dnp3GroupParserBuilder.OpenCAKey(AuthenticationAsymmetricKeys, AuthenticationOptions.KeyStorageProvider, true))
            {
              // If either key cannot be opened, the certificate stays empty and only the two
              // header bytes go out.
              if (certificationAuthorityKey != null)
              {
                using (CngKey userKey = Dnp3GroupParserBuilder.OpenUserKey(AuthenticationAsymmetricKeys, AuthenticationOptions.KeyStorageProvider, rtuName, userName, false))
                {
                  if (userKey != null)
                  {
                    byte[] certificate = TestSet6000.BouncyCastle.Certificate.CreateSelfSignedDsaCertificate(
                      certificateType, certificationAuthorityKey, userKey, userName, apObject.PointDataVector[objectIdx].PointAuthentication.UserRoleInfo);
                    // Storing the certificate on the point means the next call skips the key work.
                    apObject.PointDataVector[objectIdx].PointAuthentication.UserRoleInfo.Certificate = new ByteVector(certificate);
                  }
                }
              }
            }
          }
          objectData.BuildByteVectorData(apObject.PointDataVector[objectIdx].PointAuthentication.UserRoleInfo.Certificate);
          // Every certificate object advances StatusChangeSequence, whether or not a certificate
          // was created.
          AuthenticationState.StatusChangeSequence++;
          break;
        }
        
        case 9:
        {                    
          // Aggressive-mode MAC: room is checked for the MAC bytes only.
          if (!objectData.SpaceAvailable(Dnp3GroupParserBuilder.MacSize(AuthenticationState.ChallengeMacAlgorithm(apControl.Uns), network, version), maxSize))
          {
            return false;
          }
          // The MAC covers the received challenge message, then the application header built so
          // far, then the objects already in objectData. The MAC must be the last object, because
          // it covers everything appended before it.
          ProtocolDataCollection challengeAdsu = new ProtocolDataCollection();
          challengeAdsu.AddRange(AuthenticationState.ReceiveChallengeMessage(apControl.Uns));
          challengeAdsu.AddRange(applicationData);
          challengeAdsu.AddRange(objectData);
          Dnp3SessionKey sk = AuthenticationSymmetricKeyState.GetSessionKey(rtuId, apObject.PointDataVector[objectIdx].PointAuthentication.UserNumber, apFunction, Dnp3GroupParserBuilder.KeySize(AuthenticationOptions.KeyWrapAlgorithm));
          // One-shot test: the MAC is made with a newly constructed key instead of the session
          // key.
          if (AuthenticationOptions.TestInvalidAggressive)
          {
            AuthenticationOptions.TestInvalidAggressive = false;
            sk = new Dnp3SessionKey(Dnp3GroupParserBuilder.KeySize(AuthenticationOptions.KeyWrapAlgorithm));
          }
          // The IV combines source address, user number, KeyChangeSequence and sequence number, as
          // in variation 2.
          objectData.BuildByteArrayData(Dnp3GroupParserBuilder.BuildMac(AuthenticationState.ChallengeMacAlgorithm(apControl.Uns), network, version,
            sk.SessionKey(), Dnp3GroupParserBuilder.BuildIv(sourceAddress, 
              apObject.PointDataVector[objectIdx].PointAuthentication.UserNumber, AuthenticationState.KeyChangeSequence,
              apObject.PointDataVector[objectIdx].PointAuthentication.SequenceNumber), challengeAdsu.ToByteArray()));
          break;
        }
        
        case 10:
        {                    
                        
          // User status change: the signed data starts with operation, status change sequence,
          // first role id, expiry and name length, the same fields as the object itself.
          KeyChangeMethod changeMethod = apObject.PointDataVector[objectIdx].PointAuthentication.KeyChangeMethod;
          ProtocolDataCollection tempSignedData = new ProtocolDataCollection();
          // Operation, StatusChangeSequence, 
          tempSignedData.BuildUInt8Data((byte)apObject.PointDataVector[objectIdx].PointAuthentication.UserRoleInfo.Operation);
          // The sequence signed here is written again below, before it is incremented, so the
          // signature and the object carry the same value.
          tempSignedData.BuildUInt32Data(AuthenticationState.StatusChangeSequence);
          // Only the first role id is signed and sent.
          tempSignedData.BuildUInt16Data((ushort)apObject.PointDataVector[objectIdx].PointAuthentication.UserRoleInfo.RoleIds.First());
          tempSignedData.BuildUInt16Data(apObject.PointDataVector[objectIdx].PointAuthentication.UserRoleInfo.Expiry);
          tempSignedData.BuildUInt16Data((ushort)apObject.PointDataVector[objectIdx].PointAuthentication.UserRoleInfo.Name.Items.Count);
          // For an Add operation user number 0 goes into the IV; otherwise the point's user number
          // is used.
          int tempUserNumber = apObject.PointDataVector[objectIdx].PointAuthentication.UserRoleInfo.Operation == UserStatusOperation.Add ? 0 : apObject.PointDataVector[objectIdx].PointAuthentication.UserNumber;
          ushort temp16UserNumber = (ushort)tempUserNumber;
          // Empty arrays stand in when a branch does not fill them, so the length fields below
          // then write 0.
          byte[] signatureData = new byte[0];
          byte[] publicKey = new byte[0];
          switch (changeMethod)
          {
            // Symmetric methods append the name and MAC the data with the update key stored under
            // outstation 0 and user 0. This branch always uses version 5 rules.
            case KeyChangeMethod.Sym_3:
            case KeyChangeMethod.Sym_4:
            case KeyChangeMethod.Sym_5:
            {
              tempSignedData.BuildByteVectorData(apObject.PointDataVector[objectIdx].PointAuthentication.UserRoleInfo.Name);
              signatureData = Dnp3GroupParserBuilder.BuildMac(Dnp3GroupParserBuilder.MacKeyChangeMethod(changeMethod),
                network, AuthenticationVersion.V5, AuthenticationSymmetricKeyState.GetUpdateKey(0, 0).DecryptUpdateKey(),
                Dnp3GroupParserBuilder.BuildIv(sourceAddress, temp16UserNumber, AuthenticationState.StatusChangeSequence, 0),
                tempSignedData.ToByteArray());
              break;
            }

            // Asymmetric methods append the public key length, name and the user's public key,
            // then sign all of it with the CA key.
            case KeyChangeMethod.Asym_68:
            case KeyChangeMethod.Asym_69:
            case KeyChangeMethod.Asym_71:
            case KeyChangeMethod.Asym_70:
            case KeyChangeMethod.Asym_67:
            {
              try
              {
                string userName = Encoding.UTF8.GetString(apObject.PointDataVector[objectIdx].PointAuthentication.UserRoleInfo.Name.Items.ToArray());
                using (CngKey caKey = Dnp3GroupParserBuilder.OpenCAKey(AuthenticationAsymmetricKeys, AuthenticationOptions.KeyStorageProvider, true))
                {
                  if (caKey != null)
                  {
                    using (CngKey userKey = Dnp3GroupParserBuilder.OpenUserKey(AuthenticationAsymmetricKeys, AuthenticationOptions.KeyStorageProvider, rtuName, userName, false))
                    {
                      if (userKey != null)
                      {
                        // The user's public key is encoded as subject public key info and included
                        // both in the signed data and in the object.
                        publicKey = TestSet6000.BouncyCastle.Certificate.SubjectPublicDsaKeyInfo(userKey);
                        tempSignedData.BuildUInt16Data((ushort)publicKey.Length);
                        tempSignedData.BuildByteVectorData(apObject.PointDataVector[objectIdx].PointAuthentication.UserRoleInfo.Name);
                        tempSignedData.BuildByteArrayData(publicKey);
                        signatureData = Dnp3GroupParserBuilder.BuildSignature(Dnp3GroupParserBuilder.KeyChangeAlgorithm(changeMethod), caKey, tempSignedData.ToByteArray());
                      }
                    }
                  }
                }
              }
              catch (Exception ex)
              {
                // Failures are shown in a warning box, and the object is still written with
                // whatever public key and signature were set, possibly empty.
                System.Windows.Forms.MessageBox.Show($"{(APObj120Var)apObject.Variation} {ex.Message}", ex.GetType().ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
              }
              break;
            }
          }
          // Wire layout: method, operation, sequence, role, expiry, the name, public key and
          // signature lengths, then the three blocks.
          objectData.BuildUInt8Data((byte)apObject.PointDataVector[objectIdx].PointAuthentication.KeyChangeMethod);
          objectData.BuildUInt8Data((byte)apObject.PointDataVector[objectIdx].PointAuthentication.UserRoleInfo.Operation);
          // Post-increment: the signed sequence is written, then advanced for the next change.
          objectData.BuildUInt32Data(AuthenticationState.StatusChangeSequence++);
          objectData.BuildUInt16Data((ushort)apObject.PointDataVector[objectIdx].PointAuthentication.UserRoleInfo.RoleIds.First());
          objectData.BuildUInt16Data(apObject.PointDataVector[objectIdx].PointAuthentication.UserRoleInfo.Expiry);
          objectData.BuildUInt16Data((ushort)apObject.PointDataVector[objectIdx].PointAuthentication.UserRoleInfo.Name.Items.Count);
          objectData.BuildUInt16Data((ushort)publicKey.Length);
          objectData.BuildUInt16Data((ushort)signatureData.Length);
          objectData.BuildByteVectorData(apObject.PointDataVector[objectIdx].PointAuthentication.UserRoleInfo.Name);
          objectData.BuildByteArrayData(publicKey);
          objectData.BuildByteArrayData(signatureData);
          break;
        }
        
        case 11:
        {                    
          // Update key change request. For key change methods whose numeric value is below 0x40
          // the challenge holds random bytes; for others it is empty.
          KeyChangeMethod changeMethod = apObject.PointDataVector[objectIdx].PointAuthentication.KeyChangeMethod;
          ByteVector macData = new ByteVector();
          if ((int)changeMethod < 0x40)
          {
            macData = new ByteVector(ChallengeData(Dnp3GroupParserBuilder.ChallengeSize(changeMethod)));
          }
          objectData.BuildUInt8Data((byte)changeMethod);
          objectData.BuildUInt16Data((ushort)apObject.PointDataVector[objectIdx].PointAuthentication.UserRoleInfo.Name.Items.Count);
          objectData.BuildUInt16Data((ushort)macData.Items.Count);
          objectData.BuildByteVectorData(apObject.PointDataVector[objectIdx].PointAuthentication.UserRoleInfo.Name);
          objectData.BuildByteVectorData(macData);
          // Saved as MasterChallengeData for the signature of variation 14 and the MAC of
          // variation 15.
          AuthenticationState.MasterChallengeData = macData;
          break;
        }
        
        case 12:
        {                    
          KeyChangeMethod changeMethod = apObject.PointDataVector[objectIdx].PointAuthentication.KeyChangeMethod;
          // Outstation challenge of the size the key change method calls for.
          ByteVector macData = new ByteVector(ChallengeData(Dnp3GroupParserBuilder.ChallengeSize(changeMethod)));
          objectData.BuildUInt32Data(apObject.PointDataVector[objectIdx].PointAuthentication.SequenceNumber);
          objectData.BuildUInt16Data(apObject.PointDataVector[objectIdx].PointAuthentication.UserNumber);
          objectData.BuildUInt16Data((ushort)macData.Items.Count);
          objectData.BuildByteVectorData(macData);
          // Saved as OutstationChallengeData, which variations 13, 14 and 15 read back.
          AuthenticationState.OutstationChallengeData = macData;
          break;
        }
        
        case 13:
        {                    
          KeyChangeMethod changeMethod = apObject.PointDataVector[objectIdx].PointAuthentication.KeyChangeMethod;
          // A new update key is created for this user and stored in the key state before it is
          // encrypted and sent, so later lookups return the new key.
          Dnp3UpdateKey updateKey = new Dnp3UpdateKey(rtuName, rtuId, apObject.PointDataVector[objectIdx].PointAuthentication.UserNumber, Dnp3GroupParserBuilder.KeySize(AuthenticationOptions.KeyWrapAlgorithm));
          AuthenticationSymmetricKeyState.SetUpdateKey(updateKey, Dnp3GroupParserBuilder.KeySize(AuthenticationOptions.KeyWrapAlgorithm));
          ProtocolDataCollection reKeyData = new ProtocolDataCollection();
          // Plain data: the user name, the new update key and the outstation challenge from
          // variation 12.
          reKeyData.BuildByteVectorData(apObject.PointDataVector[objectIdx].PointAuthentication.UserRoleInfo.Name);
          reKeyData.BuildByteArrayData(AuthenticationSymmetricKeyState.GetUpdateKey(rtuId, apObject.PointDataVector[objectIdx].PointAuthentication.UserNumber).DecryptUpdateKey());
          reKeyData.BuildByteArrayData(AuthenticationState.OutstationChallengeData.Items.ToArray());
          // Zero padding to a multiple of 8, as in variation 6; a length already divisible by 8
          // gets 8 more bytes.
          reKeyData.BuildData(0, 8 - reKeyData.Count % 8);
          // KeyChangeSequence and user number lead the object, followed by the encrypted length
          // and bytes.
          objectData.BuildUInt32Data(AuthenticationState.KeyChangeSequence);
          objectData.BuildUInt16Data(apObject.PointDataVector[objectIdx].PointAuthentication.UserNumber);
          switch (changeMethod)
          {
            case KeyChangeMethod.Sym_3:
            case KeyChangeMethod.Sym_4:
            case KeyChangeMethod.Sym_5:
            {
              // Symmetric methods wrap with the update key stored under 0, 0. If that key is
              // missing, nothing follows the user number.
              AesKeyWrap keyWrap = new AesKeyWrap(AuthenticationSymmetricKeyState.GetUpdateKey(0, 0).DecryptUpdateKey());
              if (keyWrap.Key() != null)
              {
                byte[] encryptedReKeyData = keyWrap.KeyWrap(reKeyData.ToByteArray());
                objectData.BuildUInt16Data((ushort)encryptedReKeyData.Count());
                objectData.BuildByteArrayData(encryptedReKeyData);
              }
              break;
            }

            case KeyChangeMethod.Asym_68:
            case KeyChangeMethod.Asym_69:
            case KeyChangeMethod.Asym_71:
            case KeyChangeMethod.Asym_70:
            case KeyChangeMethod.Asym_67:
            {
              byte[] encryptedUpdateKey = new byte[0];
              try
              {
                using (CngKey userKey = Dnp3GroupParserBuilder.OpenRtuKey(AuthenticationAsymmetricKeys, AuthenticationOptions.KeyStorageProvider, rtuName, false))
                {
                  if (userKey != null)
                  {
                    // Asymmetric methods encrypt with the outstation's RSA key, using the hash the
                    // key change method names.
                    Security.Cryptography.RSACng rsaAlgorithm = new Security.Cryptography.RSACng(userKey);
                    rsaAlgorithm.EncryptionHashAlgorithm = Dnp3GroupParserBuilder.KeyChangeAlgorithm(changeMethod);
                    encryptedUpdateKey = rsaAlgorithm.EncryptValue(reKeyData.ToByteArray());
                  }
                }
              }
              catch (Exception ex)
              {
                System.Windows.Forms.MessageBox.Show($"{(APObj120Var)apObject.Variation} {ex.Message}", ex.GetType().ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
              }
              // The user number and the ciphertext are kept for the signature of variation 14. On
              // failure the ciphertext is empty and a zero length is written.
              AuthenticationState.UserNumber = apObject.PointDataVector[objectIdx].PointAuthentication.UserNumber;
              AuthenticationState.EncryptedUpdateKey = new ByteVector(encryptedUpdateKey);
              objectData.BuildUInt16Data((ushort)encryptedUpdateKey.Count());
              objectData.BuildByteArrayData(encryptedUpdateKey);
              break;
            }
          }
          break;
        }
        
        case 14:
        {                    
          KeyChangeMethod changeMethod = apObject.PointDataVector[objectIdx].PointAuthentication.KeyChangeMethod;
          // Signed data: outstation name, both challenges, KeyChangeSequence, user number and the
          // encrypted update key from variation 13. Variations 11-13 must therefore precede this
          // one on the same state.
          ProtocolDataCollection encryptedSignedData = new ProtocolDataCollection();
          encryptedSignedData.BuildStringData(rtuName);
          encryptedSignedData.BuildByteVectorData(AuthenticationState.MasterChallengeData);
          encryptedSignedData.BuildByteVectorData(AuthenticationState.OutstationChallengeData);
          encryptedSignedData.BuildUInt32Data(AuthenticationState.KeyChangeSequence);
          encryptedSignedData.BuildUInt16Data(AuthenticationState.UserNumber);
          encryptedSignedData.BuildByteVectorData(AuthenticationState.EncryptedUpdateKey);
          try
          {
            // Signed with the user's key, found by the user name held in AuthenticationState. If
            // it cannot be opened, nothing is appended.
            using (CngKey userKey = Dnp3GroupParserBuilder.OpenUserKey(AuthenticationAsymmetricKeys, AuthenticationOptions.KeyStorageProvider, rtuName, Encoding.UTF8.GetString(AuthenticationState.UserName.Items.ToArray()), true))
            {
              if (userKey != null)
              {
                byte[] signatureData = Dnp3GroupParserBuilder.BuildSignature(Dnp3GroupParserBuilder.KeyChangeAlgorithm(changeMethod),
                  userKey, encryptedSignedData.ToByteArray());
                objectData.BuildByteArrayData(signatureData);
              }
            }
          }
          catch (Exception ex)
          {
            // Errors are shown in a warning box, and the object then carries no signature.
            System.Windows.Forms.MessageBox.Show($"{(APObj120Var)apObject.Variation} {ex.Message}", ex.GetType().ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
          }
          break;
        }
        
        case 15:
        {                    
          // Confirmation MAC input. The order of names and challenges depends on direction, so
          // each side builds its own layout.
          ProtocolDataCollection challengeResponse = new ProtocolDataCollection();
          if (direction == MessageDirection.MasterSlave)
          {
            // Master to outstation: outstation name, master challenge, outstation challenge.
            challengeResponse.BuildStringData(rtuName);
            challengeResponse.BuildByteVectorData(AuthenticationState.MasterChallengeData);
            challengeResponse.BuildByteVectorData(AuthenticationState.OutstationChallengeData);
          }
          else
          {
            // Other direction: user name, outstation challenge, master challenge.
            challengeResponse.BuildByteVectorData(apObject.PointDataVector[objectIdx].PointAuthentication.UserRoleInfo.Name);
            challengeResponse.BuildByteVectorData(AuthenticationState.OutstationChallengeData);
            challengeResponse.BuildByteVectorData(AuthenticationState.MasterChallengeData);
          }
          challengeResponse.BuildUInt32Data(AuthenticationState.KeyChangeSequence);
          challengeResponse.BuildUInt16Data(AuthenticationState.UserNumber);
          // The MAC is keyed with the update key for this outstation and user, always under
          // version 5 rules. Its IV includes the GMAC sequence for this station type.
          objectData.BuildByteArrayData(Dnp3GroupParserBuilder.BuildMac(
            Dnp3GroupParserBuilder.MacKeyChangeMethod(AuthenticationState.KeyChangeMethod), network, AuthenticationVersion.V5,
            AuthenticationSymmetricKeyState.GetUpdateKey(rtuId, AuthenticationState.UserNumber).DecryptUpdateKey(),
            Dnp3GroupParserBuilder.BuildIv(sourceAddress, AuthenticationState.UserNumber, AuthenticationState.KeyChangeSequence, AuthenticationState.GmacSequence(StationType)),
            challengeResponse.ToByteArray()));
          break;
        }
      }
      return true;
    }

    // Group121-122 Octet String-
    // One variation with Octet String of any length
    private bool BuildApplicationGroup121(ProtocolDataCollection objectData, DnpAPObject apObject, int objectIdx, int maxSize)
    {
      switch (apObject.Variation)
      {
        case 1:
        {                    
          if (!objectData.SpaceAvailable(5, maxSize))
          {
            return false;
          }
          // Security statistic: three bytes taken from DataQuality, then the 32-bit count.
          int tempInt32 = (int)(long)apObject.PointDataVector[objectIdx].PointData;
          uint tempFlags = (uint)apObject.PointDataVector[objectIdx].PointData.DataQuality; 
          // BuildData writes three bytes of the quality value; higher bits are dropped.
          objectData.BuildData(tempFlags, 3);
          objectData.BuildInt32Data(tempInt32);
          break;
        }
      }
      return true;
    }

    private bool BuildApplicationGroup122(ProtocolDataCollection objectData, DnpAPObject apObject, int objectIdx, int maxSize)
    {
      switch (apObject.Variation)
      {
        case 1:
        {                    
          if (!objectData.SpaceAvailable(5, maxSize))
          {
            return false;
          }
          // Same layout as group 121 variation 1.
          int tempInt32 = (int)(long)apObject.PointDataVector[objectIdx].PointData;
          uint tempFlags = (uint)apObject.PointDataVector[objectIdx].PointData.DataQuality; 
          objectData.BuildData(tempFlags, 3);
          objectData.BuildInt32Data(tempInt32);
          break;
        }

        case 2:
        {                    
          if (!objectData.SpaceAvailable(11, maxSize))
          {
            return false;
          }
          // Variation 2 adds the 6-byte time after the count.
          int tempInt32 = (int)(long)apObject.PointDataVector[objectIdx].PointData;
          uint tempFlags = (uint)apObject.PointDataVector[objectIdx].PointData.DataQuality; 
          objectData.BuildData(tempFlags, 3);
          objectData.BuildInt32Data(tempInt32);
          BuildApplicationDateTime(objectData, apObject.PointDataVector[objectIdx].PointData);
          break;
        }
      }
      return true;
    }

    /// <summary>
    /// Writes the time field for every timed variation, which the callers' room checks size at 6
    /// bytes.
    /// </summary>
    private void BuildApplicationDateTime(ProtocolDataCollection objectData, AseTypeData pointData)
    {
      // The point's own timestamp is used whenever it is valid.
      if(pointData.IsTimestampValid())
      {
        objectData.BuildDateTimeData(pointData.Timestamp.DateTime);
      }
      else
      {
        // Fallback: the DateTime of a new VelroNex built with BuildUtcDateTime.
        objectData.BuildDateTimeData(new VelroNex(BuildUtcDateTime).DateTime);
      }      
    }

    /// <summary>
    /// Returns size bytes from the builder's cryptographic RNG; a size of 0 gives an empty array.
    /// </summary>
    private byte[] ChallengeData(int size)
    {
      byte[] temp = new byte[size];
      // Fills the whole array, so every challenge is fresh.
      RNG.GetBytes(temp);
      return temp;
    }
  }
}
