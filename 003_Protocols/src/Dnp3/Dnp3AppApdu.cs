using System;
using System.Collections.Generic;
using BaseData;
using BaseData.Dnp;
using BaseData.Messages;

namespace Protocols.Dnp3
{
  public class Dnp3AppApdu : ICloneable
  {
    private const uint Unassigned = 0x80000000;

    DnpApplicationGroupCollection applicationObjects;


    /// <summary>Gets or sets the application control.</summary>
    /// <value>The application control.</value>
    public APControl ApplicationControl { get; set; }

    /// <summary>Gets or sets the application function.</summary>
    /// <value>The application function.</value>
    public APFunction ApplicationFunction { get; set; }

    /// <summary>Gets or sets the internal indications.</summary>
    /// <value>The internal indications.</value>
    public Indications InternalIndications { get; set; }

    /// <summary>Gets the application objects.</summary>
    /// <value>The application objects.</value>
    public DnpApplicationGroupCollection ApplicationObjects => applicationObjects;

    /// <summary>Gets or sets the application fragment.</summary>
    /// <value>The application fragment.</value>
    public ProtocolDataCollection ApplicationFragment { get; set; }


    /// <summary>Gets or sets index of the group.</summary>
    /// <value>Index of the group.</value>
    int GroupIdx { get; set; }

    /// <summary>Gets or sets index of the object.</summary>
    /// <value>Index of the object.</value>
    int ObjectIdx { get; set; }


    /// <summary>Gets or sets state of the parse.</summary>
    /// <value>The state of the parse.</value>
    ParseState ParseState { get; set; }

    /// <summary>Gets or sets the ap object.</summary>
    /// <value>The ap object.</value>
    DnpAPObject APObject { get; set; }

    /// <summary>Gets or sets the object data.</summary>
    /// <value>The object data.</value>
    ProtocolDataCollection ObjectData { get; set; }


    /// <summary>Dnp 3 application pdu.</summary>
    public Dnp3AppApdu()
    {
      ApplicationFragment = new ProtocolDataCollection();

      ApplicationFunction = APFunction.None;
      ApplicationControl = new APControl();
      applicationObjects = new DnpApplicationGroupCollection();
      ParseState          = ParseState.Header;
      APObject            = new DnpAPObject();
      ObjectData          = new ProtocolDataCollection();
    }

    /// <summary>Dnp 3 application pdu.</summary>
    /// <param name="applicationControl">The application control.</param>
    /// <param name="applicationFunction">The application function.</param>
    public Dnp3AppApdu(APControl applicationControl, APFunction applicationFunction)
      : this()
    {
      ApplicationControl = applicationControl;
      ApplicationFunction = applicationFunction;
    }

    /// <summary>Dnp 3 application pdu.</summary>
    /// <param name="applicationControl">The application control.</param>
    /// <param name="applicationFunction">The application function.</param>
    /// <param name="applicationObjects">The application objects.</param>
    public Dnp3AppApdu(APControl applicationControl, APFunction applicationFunction, DnpApplicationGroupCollection applicationObjects)
      : this(applicationControl, applicationFunction)
    {
      if (applicationObjects != null)
        this.applicationObjects.AddRange(applicationObjects);
    }

    /// <summary>Dnp 3 application pdu.</summary>
    /// <param name="applicationControl">The application control.</param>
    /// <param name="applicationFunction">The application function.</param>
    /// <param name="internalIndications">The internal indications.</param>
    public Dnp3AppApdu(APControl applicationControl, APFunction applicationFunction, Indications internalIndications)
      : this(applicationControl, applicationFunction)
    {
      InternalIndications = internalIndications;
    }

    /// <summary>Dnp 3 application pdu.</summary>
    /// <param name="applicationControl">The application control.</param>
    /// <param name="applicationFunction">The application function.</param>
    /// <param name="internalIndications">The internal indications.</param>
    /// <param name="applicationObjects">The application objects.</param>
    public Dnp3AppApdu(APControl applicationControl, APFunction applicationFunction, Indications internalIndications,
                       DnpApplicationGroupCollection applicationObjects)
      : this(applicationControl, applicationFunction, internalIndications)
    {
      // Unlike the overload with no indications, there is no null check here, so the groups
      // argument must not be null.
      this.applicationObjects.AddRange(applicationObjects);
    }

    /// <summary>Clones the given object.</summary>
    /// <param name="obj">Object to clone.</param>
    protected Dnp3AppApdu(Dnp3AppApdu obj)
      : this()
    {
      // Control, groups and fragment are cloned, so the copy does not share them with the source.
      // Function and indications are copied as values.
      ApplicationControl      = (APControl)obj.ApplicationControl.Clone();
      ApplicationFunction     = obj.ApplicationFunction;
      InternalIndications     = obj.InternalIndications;
      applicationObjects      = (DnpApplicationGroupCollection)obj.ApplicationObjects.Clone();
      ApplicationFragment     = (ProtocolDataCollection)obj.ApplicationFragment.Clone();
    }


    /// <summary>Parses the application.</summary>
    /// <param name="objectParser">The object parser.</param>
    /// <param name="rtuName">Name of the rtu.</param>
    /// <param name="rtuId">The rtu id.</param>
    /// <param name="network">if set to <c>true</c> [network].</param>
    /// <param name="version">The version.</param>
    /// <param name="sourceAddress">The source address.</param>
    /// <param name="applicationFragment">The application fragment.</param>
    /// <returns></returns>
    public bool ParseApplication(Dnp3GroupParser objectParser, string rtuName, ushort rtuId, bool network,
                                 AuthenticationVersion version, ushort sourceAddress,
                                 ProtocolDataCollection applicationFragment)
    {
      // A copy is kept so the raw fragment stays available even if the parsing below changes the
      // passed collection.
      ApplicationFragment = (ProtocolDataCollection)applicationFragment.Clone();

      ProtocolDataCollection appHeader = new ProtocolDataCollection();
      // Requests give MasterSlave and responses SlaveMaster; only a fragment too short for its
      // header gives None and is rejected here.
      MessageDirection direction = ParseApplicationHeader(applicationFragment, appHeader);
      if (direction == MessageDirection.None)
        return false;

      ParseState = ParseState.Header;
      // Group parsing starts after the application header. The offset is the header length: total
      // count minus the bytes copied into appHeader.
      return ParseApplicationGroups(objectParser, applicationFragment, applicationFragment.Count - appHeader.Count, rtuName,
                                    rtuId, network, version, direction, sourceAddress);
    }

    /// <summary>Gets the number of bytes in the application message header.</summary>
    /// <param name="applicationFragment">The application fragment.</param>
    /// <param name="groupData">The component fragment following the application header.</param>
    /// <returns>The message direction. Zero if no application.</returns>
    public MessageDirection ParseApplicationHeader(ProtocolDataCollection applicationFragment, ProtocolDataCollection groupData)
    {
      ParseState = ParseState.Header;
      // Stays 0 unless a response function is seen. An empty or null fragment therefore returns 0.
      MessageDirection direction = 0;
      int position = 0;

      if (applicationFragment != null && applicationFragment.Count != 0)
      {
        if (applicationFragment.Count < 1)
          return MessageDirection.None;

        ApplicationControl = new APControl((byte)applicationFragment[position++].WordData);

        if (applicationFragment.Count < 2)
          return MessageDirection.None;
        ApplicationFunction = (APFunction)applicationFragment[position++].WordData;

        switch (ApplicationFunction)
        {
          case APFunction.AuthenticationResponse:
          case APFunction.Response:
          case APFunction.Unsolicited:
            // Responses carry two bytes of internal indications after control and function, so at
            // least 4 bytes are needed.
            if (applicationFragment.Count < 4)
              return MessageDirection.None;

            byte low  = (byte)applicationFragment[position++].WordData;
            byte high = (byte)applicationFragment[position++].WordData;
            // Indications are little endian: the low byte comes first on the wire.
            InternalIndications = (Indications)AseBitArray.MakeWord(low, high);
            direction = MessageDirection.SlaveMaster;
            break;
        }

        if (groupData != null)
        {
          while (position < applicationFragment.Count)
          {
            ProtocolData data = applicationFragment[position++];
            groupData.Add(data);
          }
        }
      }

      return direction;
    }

    /// <summary>Parses the application groups.</summary>
    /// <param name="objectParser">The object parser.</param>
    /// <param name="applicationData">The application data.</param>
    /// <param name="position">The position.</param>
    /// <param name="rtuName">Name of the rtu.</param>
    /// <param name="rtuId">The rtu id.</param>
    /// <param name="network">if set to <c>true</c> [network].</param>
    /// <param name="version">The version.</param>
    /// <param name="direction">The direction.</param>
    /// <param name="sourceAddress">The source address.</param>
    /// <returns>True when the data ends between groups; a whole fragment that ends inside a header
    /// or a group is malformed. Callers that parse segment by segment ignore it.</returns>
    public bool ParseApplicationGroups(Dnp3GroupParser objectParser, ProtocolDataCollection applicationData, int position,
                                       string rtuName, ushort rtuId, bool network, AuthenticationVersion version,
                                       MessageDirection direction, ushort sourceAddress)
    {
      // Parse state lives in fields (ParseState, APObject, ObjectData, ObjectIdx, GroupIdx), so
      // concurrent calls on one instance must not interleave.
      lock (this)
      {
        // ParseGroupHeader returns Header only when the data runs out inside the header.
        bool headerCut = false;
        while (position < applicationData.Count)
        {
          switch (ParseState)
          {
            case ParseState.Header:
              APObject = new DnpAPObject();
              ObjectData = new ProtocolDataCollection();
              ObjectIdx = 0;
              ParseState = ParseGroupHeader(applicationData, ref position);
              headerCut = ParseState == ParseState.Header;
              if (ParseState == ParseState.Object)
                ParseState = Dnp3GroupBuilder.FunctionState(Dnp3GroupParser.FunctionState(APObject, ParseState, ApplicationFunction), ApplicationFunction, APObject.GroupType);
              break;
            case ParseState.Index:
              ParseState = ParseGroupIndex(applicationData, ref position);
              if (ParseState == ParseState.Object)
                ParseState = Dnp3GroupParser.FunctionState(APObject, ParseState, ApplicationFunction);
              break;
            case ParseState.Object:
              // Object id defaults to Range1 plus the ordinal. With a prefix, the parsed prefix
              // value in GroupIdx is used instead. For SizeIndex8 the prefix value is passed as a
              // separate index and objId stays range based.
              uint currentObject = (uint)ObjectIdx;
              uint objId = APObject.Range1 + currentObject;

              uint indexObjId = 0;
              if (APObject.Qualifier.PrefixCode != ObjectPrefixCode.Index0)
              {
                if (APObject.Qualifier.RangeCode == RangeSpecifierCode.Variable)
                  indexObjId = (uint)GroupIdx;
                else objId = (uint)GroupIdx;
              }

              AseObjectId aseObjectId = new AseObjectId(Unassigned, sourceAddress, Unassigned, Unassigned,
                                                        PointType.Unknown, objId);

              ParseState = objectParser.ParseApplicationObject(ObjectData, APObject, aseObjectId, indexObjId, ref currentObject, applicationData, ref position, rtuName, rtuId, network, version, direction, ApplicationControl, ApplicationFunction, sourceAddress);
              ObjectIdx = (int) currentObject;
              break;
          }

          // A finished group is stored and parsing resets for the next group header. The parse
          // state persists between calls, so a group can span calls.
          if (ParseState == ParseState.Done)
          {
            ApplicationObjects.Add(APObject);
            ParseState = ParseState.Header;
            ObjectData.Clear();
          }
        }

        // A group is still unfinished at the end of the fragment. A copy is stored so that
        // APObject can keep filling in while later fragments are parsed.
        if (ObjectData.Count != 0)
          ApplicationObjects.Add((DnpAPObject)APObject.Clone());

        return ParseState == ParseState.Header && !headerCut;
      }
    }


    /// <summary>Builds the application request.</summary>
    /// <param name="objectBuilder">The object builder.</param>
    /// <param name="rtuName">Name of the rtu.</param>
    /// <param name="rtuId">The rtu id.</param>
    /// <param name="network">if set to <c>true</c> [network].</param>
    /// <param name="version">The version.</param>
    /// <param name="sourceAddress">The source address.</param>
    /// <param name="buildUtcDateTime">if set to <c>true</c> [build UTC date time].</param>
    /// <param name="fragmentSize">Size of the fragment.</param>
    public void BuildApplicationRequest(Dnp3GroupBuilder objectBuilder, string rtuName, ushort rtuId, bool network,
                                        AuthenticationVersion version, ushort sourceAddress, bool buildUtcDateTime, int fragmentSize)
    {
      ApplicationFragment = new ProtocolDataCollection();
      // FIN is set before building. BuildApplicationGroups clears it when the objects overflow
      // this fragment.
      ApplicationControl.Fin = true;
      ApplicationFragment.Add(new ProtocolData((byte)ApplicationControl));
      ApplicationFragment.Add(new ProtocolData((byte)ApplicationFunction));
      objectBuilder.BuildUtcDateTime = buildUtcDateTime;
      // The fragment size passed on excludes the 2 header bytes already written.
      ApplicationFragment.AddRange(BuildApplicationGroups(objectBuilder, ApplicationFragment, network, version, 0,
                                                          rtuName, rtuId, sourceAddress, ApplicationControl,
                                                          ApplicationFunction, fragmentSize - 2));
    }

    /// <summary>Builds the application response.</summary>
    /// <param name="objectBuilder">The object builder.</param>
    /// <param name="rtuName">Name of the rtu.</param>
    /// <param name="rtuId">The rtu id.</param>
    /// <param name="network">if set to <c>true</c> [network].</param>
    /// <param name="version">The version.</param>
    /// <param name="sourceAddress">The source address.</param>
    /// <param name="buildUtcDateTime">if set to <c>true</c> [build UTC date time].</param>
    /// <param name="fragmentSize">Size of the fragment.</param>
    public void BuildApplicationResponse(Dnp3GroupBuilder objectBuilder, string rtuName, ushort rtuId, bool network,
                                         AuthenticationVersion version,
                                         ushort sourceAddress, bool buildUtcDateTime, int fragmentSize)
    {
      ApplicationFragment = new ProtocolDataCollection();
      ApplicationControl.Fin = true;
      ApplicationFragment.Add(new ProtocolData((byte)ApplicationControl));
      ApplicationFragment.Add(new ProtocolData((byte)ApplicationFunction));
      // Indications are written low byte first, matching ParseApplicationHeader.
      ApplicationFragment.Add(new ProtocolData(AseBitArray.LOByte((ushort)InternalIndications)));
      ApplicationFragment.Add(new ProtocolData(AseBitArray.HIByte((ushort)InternalIndications)));
      objectBuilder.BuildUtcDateTime = buildUtcDateTime;
      // The fragment size passed on excludes the 4 header bytes: control, function and the two
      // indication bytes.
      ApplicationFragment.AddRange(BuildApplicationGroups(objectBuilder, ApplicationFragment, network, version, MessageDirection.SlaveMaster,
                                                          rtuName, rtuId, sourceAddress, ApplicationControl,
                                                          ApplicationFunction, fragmentSize - 4));
    }

    /// <summary>Sets the control.</summary>
    /// <param name="applicationControl">The control.</param>
    public void SetControl(APControl applicationControl)
    {
      ApplicationControl = applicationControl;
      // Patches the already built control byte in both views so the fragment stays consistent
      // without a rebuild.
      if (ApplicationFragment.Count > 0)
      {
        ApplicationFragment[0].WordData = (byte)ApplicationControl;
        ApplicationFragment[0].RawData = (byte)ApplicationControl;
      }
    }


    /// <summary>Parses the group header.</summary>
    /// <param name="applicationData">The application data.</param>
    /// <param name="position">The position.</param>
    /// <returns></returns>
    private ParseState ParseGroupHeader(ProtocolDataCollection applicationData, ref int position)
    {
      // Header bytes are gathered one by one so each field is decoded once enough bytes exist. If
      // data runs out, Header is returned and the caller loops no further.
      int signedCount = 0;
      ProtocolDataCollection headerdata = new ProtocolDataCollection();
      while (position < applicationData.Count)
      {
        headerdata.Add(applicationData[position++]);
        switch (headerdata.Count)
        {
          case 1:
            APObject.GroupType = (APObjectType)headerdata.ParseUInt8Data(ref signedCount);
            break;
          case 2:
            APObject.Variation = headerdata.ParseUInt8Data(ref signedCount);
            break;
          case 3:
            APObject.Qualifier = new APQualifier(headerdata.ParseUInt8Data(ref signedCount));
            // A qualifier with no range ends the header at 3 bytes, and no objects follow.
            if (APObject.Qualifier.RangeCode == RangeSpecifierCode.All)
            {
              APObject.Range1 = 0;
              APObject.Range2 = 0;
              return ParseState.Done;
            }
            break;
          default:
            switch (APObject.Qualifier.RangeCode)
            {
              case RangeSpecifierCode.Range8:
              case RangeSpecifierCode.Range16:
              case RangeSpecifierCode.Range32:
              case RangeSpecifierCode.Address8:
              case RangeSpecifierCode.Address16:
              case RangeSpecifierCode.Address32:
                // The range code modulo 3 gives a byte width of 1, 2 or 4 per value, 2^0 to 2^2.
                // Start and stop each take that width, so the header is complete at 3 + 2*scale
                // bytes.
                int size = (int)APObject.Qualifier.RangeCode % 3;
                int scale = (int)Math.Pow(2, size);

                if (headerdata.Count - 3 == scale)
                  APObject.Range1 = (uint)headerdata.ParseData(ref signedCount, scale);

                if (headerdata.Count - 3 == scale * 2)
                {
                  APObject.Range2 = (uint)headerdata.ParseData(ref signedCount, scale);
                  return Dnp3GroupParser.NextState(APObject, 0);
                }
                break;
              case RangeSpecifierCode.Single8:
              case RangeSpecifierCode.Single16:
              case RangeSpecifierCode.Single32:
                // The count has one width of 1, 2 or 4 bytes after subtracting 7 from the code.
                // The header is complete at 3 + scale bytes.
                size = ((int)APObject.Qualifier.RangeCode - 7) % 3;
                scale = (int)Math.Pow(2, size);

                if (headerdata.Count - 3 == scale)
                {
                  APObject.Range1 = (uint)headerdata.ParseData(ref signedCount, scale);
                  return Dnp3GroupParser.NextState(APObject, 0);
                }
                break;
              case RangeSpecifierCode.Variable:
                APObject.Range1 = (uint)headerdata.ParseUInt8Data(ref signedCount);
                return Dnp3GroupParser.NextState(APObject, 0);
              default:
                return ParseState.Done;
            }
            break;
        }
      }

      return ParseState.Header;
    }

    /// <summary>Parses the group index.</summary>
    /// <param name="applicationData">The application data.</param>
    /// <param name="position">The position.</param>
    /// <returns></returns>
    private ParseState ParseGroupIndex(ProtocolDataCollection applicationData, ref int position)
    {
      int signedCount = 0;
      ProtocolDataCollection headerdata = new ProtocolDataCollection();
      while (position < applicationData.Count)
      {
        // With a zero prefix code no bytes are consumed, so this loop only ends when position
        // reaches the end.
        if (APObject.Qualifier.PrefixCode != ObjectPrefixCode.Index0)
        {
          headerdata.Add(applicationData[position++]);

          // The prefix width comes from the prefix code: (code - 1) % 3 gives 1, 2 or 4 bytes.
          int size = ((int)APObject.Qualifier.PrefixCode - 1) % 3;
          int scale = (int)Math.Pow(2, size);

          if (headerdata.Count == scale)
          {
            GroupIdx = (int)headerdata.ParseData(ref signedCount, scale);
            return ParseState.Object;
          }
        }
      }

      return ParseState.Index;
    }

    /// <summary>Builds the application groups.</summary>
    /// <param name="objectBuilder">The object builder.</param>
    /// <param name="applicationData">The application data.</param>
    /// <param name="network">if set to <c>true</c> [network].</param>
    /// <param name="version">The version.</param>
    /// <param name="direction">The direction.</param>
    /// <param name="rtuName">Name of the rtu.</param>
    /// <param name="rtuId">The rtu id.</param>
    /// <param name="sourceAddress">The source address.</param>
    /// <param name="apControl">The application control.</param>
    /// <param name="function">The application function.</param>
    /// <param name="applicationFragmentSize">Size of the application fragment.</param>
    /// <returns>ProtocolDataCollection.</returns>
    private ProtocolDataCollection BuildApplicationGroups(Dnp3GroupBuilder objectBuilder,
                                                          ProtocolDataCollection applicationData, bool network,
                                                          AuthenticationVersion version,
                                                          MessageDirection direction, string rtuName, ushort rtuId,
                                                          ushort sourceAddress, APControl apControl,
                                                          APFunction function, int applicationFragmentSize)
    {
      ProtocolDataCollection data = new ProtocolDataCollection();

      // The first fragment restarts the group and object cursors. Continuation fragments keep the
      // cursors saved by the previous call.
      if (ApplicationControl.Fir)
      {
        GroupIdx = 0;
        ObjectIdx = 0;
      }

      for (int i = 0; i < ApplicationObjects.Count; i++)
      {
        ParseState objectState = ParseState.Header;

        DnpAPObject apObject = ApplicationObjects[i];
        if (i != GroupIdx && apObject.GroupType != APObjectType.Authentication)
          continue;

        // Only the resumed group starts part way through; every other group starts at object 0.
        uint buildObjId = (uint)(i == GroupIdx ? ObjectIdx : 0);
        int  buildObjIdx = (i == GroupIdx ? ObjectIdx : 0);

        // fix suspect qualifier specifications
        Dnp3GroupBuilder.AdjustQualifier(apObject);

        // some authentication messages need a different fragment size
        applicationFragmentSize = AdjustFragmentSize(apObject, applicationFragmentSize);

        uint numberPoints = Dnp3GroupBuilder.NumberPoints(apObject);
        int headerPosition = data.Count;
        if (!BuildApplicationHeader(data, ref objectState, apObject, buildObjIdx, apObject.Range1,
                                    apObject.Range2, applicationFragmentSize))
        {
          // didn't fit in the application fragment: the group goes in a further fragment
          if (i == GroupIdx)
            UpdateApplicationControl();
          break;
        }

        // some functions don't build objects
        objectState = Dnp3GroupBuilder.FunctionState(objectState, function, apObject.GroupType);

        // End point loop
        if (objectState == ParseState.Done)
          buildObjIdx = (int)numberPoints;

        // Each pass writes an optional prefix and then one object. If either does not fit, the
        // partial bytes are removed, the header is corrected and the loop ends.
        while (buildObjIdx < numberPoints)
        {
          int objectPosition = data.Count;

          if (objectState == ParseState.Index)
          {
            if (!BuildApplicationObjectIndex(data, ref objectState, apObject, buildObjIdx, applicationFragmentSize))
            {
              // Drop the partly written prefix so the fragment ends on an object boundary.
              if (objectPosition < data.Count)
                data.RemoveRange(objectPosition, data.Count - objectPosition);

              objectState = ParseState.Done;
            }

            // some functions don't build objects
            if (objectState == ParseState.Object)
              objectState = Dnp3GroupBuilder.FunctionState(objectState, function, apObject.GroupType);
          }

          if (objectState == ParseState.Object)
          {
            if (!objectBuilder.BuildApplicationObject(data, apObject, ref buildObjIdx, applicationFragmentSize,
                                                      applicationData, direction,
                                                      rtuName, rtuId, sourceAddress, network, version, apControl, function))
            {
              // Drop the partly written object so the fragment ends on an object boundary.
              if (objectPosition < data.Count)
                data.RemoveRange(objectPosition, data.Count - objectPosition);
              objectState = ParseState.Done;
            }
            else objectState = Dnp3GroupBuilder.NextState(apObject);
          }

          // With a size prefix, the prefix is back-filled once the object's byte count is known.
          if (objectState == ParseState.Index)
            UpdateApplicationObjectIndex(data, apObject, objectPosition, data.Count - objectPosition);

          if (objectState == ParseState.Done)
          {
            // Rewrites the range or count written by BuildApplicationHeader so it covers only the
            // objects that fit. Example: Range1 = 10 and objects 0..4 fit, so start = 10 and stop
            // = 14, size = 5.
            UpdateApplicationHeader(data, apObject, headerPosition, apObject.Range1 + buildObjId, apObject.Range1 + (uint)(buildObjIdx - 1));
            break;
          }

          // next object
          buildObjIdx += 1;
        }

        // Resume state for the next call. If the group ended, move to the next group from object
        // 0. Otherwise clear FIN and set CON so the caller sends a further fragment, then continue
        // at buildObjIdx.
        if (i == GroupIdx)
        {
          if (buildObjIdx >= numberPoints)
          {
            // we're done with this group
            GroupIdx += 1;
            buildObjIdx = 0;
          }
          else UpdateApplicationControl();
          ObjectIdx = buildObjIdx;
        }
      }

      return data;
    }

    /// <summary>Builds the application header.</summary>
    /// <param name="objectData">The object data.</param>
    /// <param name="buildState">State of the build.</param>
    /// <param name="apObject">The ap object.</param>
    /// <param name="objectIdx">Index of the object.</param>
    /// <param name="start">The start.</param>
    /// <param name="stop">The stop.</param>
    /// <param name="maxSize">Size of the maximum.</param>
    /// <returns></returns>
    private bool BuildApplicationHeader(ProtocolDataCollection objectData, ref ParseState buildState,
                                        DnpAPObject apObject, int objectIdx, uint start, uint stop, int maxSize)
    {
      int rangeSize = Dnp3GroupBuilder.RangeSize(apObject);

      // The whole header must fit, or nothing is written, so the caller can stop cleanly at a
      // group boundary.
      if (!objectData.SpaceAvailable(3 + rangeSize, maxSize))
        return false;

      objectData.BuildUInt8Data((byte)apObject.GroupType);
      objectData.BuildUInt8Data((byte)apObject.Variation);
      objectData.BuildUInt8Data((byte)apObject.Qualifier);

      switch (apObject.Qualifier.RangeCode)
      {
        case RangeSpecifierCode.Range8:
        case RangeSpecifierCode.Address8:
          // For a resumed group, start is advanced by the objects already sent; stop stays at the
          // original end.
          objectData.BuildUInt8Data((byte)((long)start + objectIdx));
          objectData.BuildUInt8Data((byte)stop);
          break;
        case RangeSpecifierCode.Range16:
        case RangeSpecifierCode.Address16:
          objectData.BuildUInt16Data((ushort)((long)start + objectIdx));
          objectData.BuildUInt16Data((ushort)stop);
          break;
        case RangeSpecifierCode.Range32:
        case RangeSpecifierCode.Address32:
          objectData.BuildUInt32Data(start + (uint)objectIdx);
          objectData.BuildUInt32Data(stop);
          break;
        case RangeSpecifierCode.All:
          buildState = ParseState.Done;
          return true;
        case RangeSpecifierCode.Single8:
          // The count field here is only a placeholder. UpdateApplicationHeader overwrites it with
          // the real count.
          objectData.BuildUInt8Data((byte)((long)start - objectIdx));
          break;
        case RangeSpecifierCode.Single16:
          objectData.BuildUInt16Data((ushort)((long)start - objectIdx));
          break;
        case RangeSpecifierCode.Single32:
          objectData.BuildUInt32Data(start - (uint)objectIdx);
          break;
        case RangeSpecifierCode.Variable:
          objectData.BuildUInt8Data((byte)start);
          break;
      }

      buildState = Dnp3GroupBuilder.NextState(apObject);
      return true;
    }

    /// <summary>Updates the application header.</summary>
    /// <param name="objectData">The object data.</param>
    /// <param name="apObject">The ap object.</param>
    /// <param name="position">The position.</param>
    /// <param name="start">The start.</param>
    /// <param name="stop">The stop.</param>
    private void UpdateApplicationHeader(ProtocolDataCollection objectData, DnpAPObject apObject, int position, uint start, uint stop)
    {
      // This is an inclusive count. Example: start 10 and stop 14 give size 5.
      uint size = stop - start + 1;
      // Skips the group, variation and qualifier bytes to reach the range field.
      position += 3;

      switch (apObject.Qualifier.RangeCode)
      {
        case RangeSpecifierCode.Range8:
        case RangeSpecifierCode.Address8:
          objectData.BuildUInt8Data(position, (byte)start);
          objectData.BuildUInt8Data(position + 1, (byte)stop);
          break;
        case RangeSpecifierCode.Range16:
        case RangeSpecifierCode.Address16:
          objectData.BuildUInt16Data(position, (ushort)start);
          objectData.BuildUInt16Data(position + 2, (ushort)stop);
          break;
        case RangeSpecifierCode.Range32:
        case RangeSpecifierCode.Address32:
          objectData.BuildUInt32Data(position, start);
          objectData.BuildUInt32Data(position + 4, stop);
          break;
        case RangeSpecifierCode.Single8:
          objectData.BuildUInt8Data(position, (byte)size);
          break;
        case RangeSpecifierCode.Single16:
          objectData.BuildUInt16Data(position, (ushort)size);
          break;
        case RangeSpecifierCode.Single32:
          objectData.BuildUInt32Data(position, size);
          break;
        case RangeSpecifierCode.Variable:
          objectData.BuildUInt8Data(position, (byte)size);
          break;
      }
    }

    /// <summary>Builds the application object index.</summary>
    /// <param name="objectData">The object data.</param>
    /// <param name="buildState">State of the build.</param>
    /// <param name="apObject">The ap object.</param>
    /// <param name="index">The index.</param>
    /// <param name="maxSize">Size of the maximum.</param>
    /// <returns></returns>
    private bool BuildApplicationObjectIndex(ProtocolDataCollection objectData, ref ParseState buildState,
                                             DnpAPObject apObject, int index, int maxSize)
    {
      if (apObject.Qualifier.PrefixCode != ObjectPrefixCode.Index0)
      {
        int size = ((int)apObject.Qualifier.PrefixCode - 1) % 3;
        int scale = (int)Math.Pow(2, size);
        // Only the prefix width is checked here; the object's own size is checked by the builder.
        if (!objectData.SpaceAvailable(scale, maxSize))
          return false;

        uint objId = 0;
        uint objSize = 0;
        if (index < apObject.PointDataVector.Count)
        {
          objId    = apObject.PointDataVector[index].PointId.PointId;
          // Converts the data size from bits to whole bytes, rounding up. Example: 12 bits gives 2
          // bytes.
          objSize = (uint)((apObject.PointDataVector[index].PointData.DataSize + 7) / 8);
        }

        switch (apObject.Qualifier.PrefixCode)
        {
          case ObjectPrefixCode.Index1:
            objectData.BuildUInt8Data((byte)objId);
            break;
          case ObjectPrefixCode.Index2:
            objectData.BuildUInt16Data((ushort)objId);
            break;
          case ObjectPrefixCode.Index4:
            objectData.BuildUInt32Data(objId);
            break;
          case ObjectPrefixCode.Object1:
            objectData.BuildUInt8Data((byte)objSize);
            break;
          case ObjectPrefixCode.Object2:
            objectData.BuildUInt16Data((ushort)objSize);
            break;
          case ObjectPrefixCode.Object4:
            objectData.BuildUInt32Data(objSize);
            break;
        }
      }

      buildState = ParseState.Object;
      return true;
    }

    /// <summary>Updates the application object index.</summary>
    /// <param name="objectData">The object data.</param>
    /// <param name="apObject">The ap object.</param>
    /// <param name="position">The position.</param>
    /// <param name="objSize">Size of the object.</param>
    private void UpdateApplicationObjectIndex(ProtocolDataCollection objectData, DnpAPObject apObject, int position, int objSize)
    {
      if (apObject.Qualifier.PrefixCode != ObjectPrefixCode.Index0 && objSize >= 0)
      {
        switch (apObject.Qualifier.PrefixCode)
        {
          case ObjectPrefixCode.Object1:
            // The size prefix counts the object bytes after the prefix, so the prefix width is
            // subtracted. Example: 9 bytes written with a 1-byte prefix gives 8.
            objectData.BuildUInt8Data(position, (byte)(objSize - 1));
            break;
          case ObjectPrefixCode.Object2:
            objectData.BuildUInt16Data(position, (ushort)(objSize - 2));
            break;
          case ObjectPrefixCode.Object4:
            objectData.BuildUInt32Data(position, (uint)(objSize - 4));
            break;
        }
      }
    }

    /// <summary>Updates the application control.</summary>
    private void UpdateApplicationControl()
    {
      ApplicationControl.Fin = false;
      ApplicationControl.Con = true;
      // Replaces the control byte already written at the front of the fragment so it carries the
      // cleared FIN and set CON.
      ApplicationFragment[0] = new ProtocolData((byte)ApplicationControl);
    }

    /// <summary>Adjusts the size of the fragment.</summary>
    /// <param name="apObject">The ap object.</param>
    /// <param name="fragmentSize">Size of the fragment.</param>
    /// <returns>System.Int32.</returns>
    private int AdjustFragmentSize(DnpAPObject apObject, int fragmentSize)
    {
      // Some authentication variations change the room left for objects by 100 bytes. The change
      // carries over to the groups that follow.
      if (apObject.GroupType == APObjectType.Authentication)
      {
        switch ((APObj120Var)apObject.Variation)
        {
          case APObj120Var.Aggressive:
            fragmentSize -= 100;
            break;
          case APObj120Var.Mac:
            fragmentSize += 100;
            break;
        }
      }

      return fragmentSize;
    }

    /// <summary>
    /// Creates a new object that is a copy of the current instance.
    /// </summary>
    /// <returns>
    /// A new object that is a copy of this instance.
    /// </returns>
    public object Clone()
    {
      return new Dnp3AppApdu(this);
    }
  }
}
