/*
 * Decodes and encodes the information-object part of IEC 60870-5 ASDUs, turning bytes into
 * IecAPObject entries (an address plus an AseTypeData value, quality and optional timestamp) and
 * back. ParseInformationObjects walks a ProtocolDataCollection from a position for a given object
 * count and type identification, reading one address per element or, with the sequence bit set,
 * one start address that is then incremented. BuildInformationObjects fills a new collection until
 * maxSize or 127 objects, keeping its progress in Index so that repeated calls, guarded by
 * BuildNextAvailable and restarted by Reset, spread one collection over several ASDUs. Both
 * directions share ObjectAddressSize and the time helpers.
 */
using BaseData;
using BaseData.Iec101;

namespace Protocols.Iec
{
    /// <summary>
    /// Parses and builds ASDUs.
    /// </summary>
    internal class Iec60870_5_ParseBuild
    {
        #region Private Constants

        /// <summary>
        /// Type identification outside the named TypeIdentification members, handled by both
        /// switches as a run of 16-bit values where only the ASDU's last value is followed by a
        /// quality byte and a seven-byte time.
        /// </summary>
        private const TypeIdentification MeasuredSequenceWithTime = (TypeIdentification)137;

        #endregion Private Constants

        #region Public Properties

        /// <summary>
        /// Gets or sets the information object address size. An address is always 3 bytes, but must begins at a specific position:
        /// 0 means there is no object address size (only valid for system commands), 1 means 1 byte size, 2 means 2 bytes size and 3 means 3 bytes size.
        /// </summary>
        public int ObjectAddressSize { get; set; }

        /// <summary>
        /// Gets or sets a value indicating if timestamp should be build as UTC or local time.
        /// </summary>
        public bool BuildUtcDateTime { get; set; }

        #endregion Public Properties

        #region Private Properties

        /// <summary>
        /// Cursor into the collection given to BuildInformationObjects; it survives between calls
        /// so that each call continues where the previous one stopped. BuildNextAvailable compares
        /// it with the collection count and Reset puts it back to 0; parsing never reads or changes
        /// it.
        /// </summary>
        private int Index { get; set; }

        #endregion Private Properties

        #region Constructors

        /// <summary>
        /// Stores the two settings; Index starts at 0, so a new instance builds from the first
        /// object without a Reset call.
        /// </summary>
        public Iec60870_5_ParseBuild(int objectAddressSize, bool buildUtcDateTime)
        {
            // Byte count of every information object address: the length given to ParseData when
            // reading and to BuildData and the space checks when writing.
            ObjectAddressSize = objectAddressSize;
            // Chooses the form of the fallback DateTime used when a point has no valid timestamp,
            // and whether the daylight-saving flag is computed for seven-byte times.
            BuildUtcDateTime = buildUtcDateTime;
        }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// Resets the build engine for using again.
        /// </summary>
        public void Reset()
        {
            // Needed before building a different collection: without it Index keeps the old
            // position, so building starts part way in or, when Index is at or past the new count,
            // builds nothing.
            Index = 0;
        }

        /// <summary>
        /// Checks if there is another application sub-protocol data to be build.
        /// </summary>
        /// <param name="applicationObjects">The application objects.</param>
        /// <returns>True if more data is available, false otherwise.</returns>
        public bool BuildNextAvailable(IecAPObjectCollection applicationObjects)
        {
            // True while objects remain from Index onward, so a caller builds ASDUs in a loop
            // until it turns false. Example: 300 small objects with enough space per ASDU give
            // calls of 127, 127 and 46 objects because of the 127 cap.
            return Index < applicationObjects.Count;
        }

        /// <summary>
        /// Parses the protocol application data.
        /// This is called by the <see cref="Iec101.ParseApplicationData" /> and <see cref="Iec104.ParseApplicationData" /> methods.
        /// </summary>
        /// <param name="typeIdent">Type of ASDU.</param>
        /// <param name="sq">The sequence bit.</param>
        /// <param name="number">Number of objects that are in ASDU.</param>
        /// <param name="applicationData">The application sub-protocol data.</param>
        /// <param name="position">The position where sub-protocol data starts.</param>
        /// <returns>A collection with the protocol application information objects.</returns>
        public IecAPObjectCollection ParseInformationObjects(TypeIdentification typeIdent, bool sq, int number,
            ProtocolDataCollection applicationData, int position)
        {
            // Every early return below hands back the objects parsed so far, so a truncated buffer
            // yields a shorter collection instead of reading past the data.
            IecAPObjectCollection applicationObjects = new IecAPObjectCollection();
            AseTypeData pointData = new AseTypeData();

            // Last address read; with the sequence bit set it is read only for the first element
            // and serves as the base for the others.
            uint objAddress = 0;

            // Step between consecutive addresses of a sequence; with 1, a sequence starting at
            // 1000 yields 1000, 1001 and 1002.
            int objAddressInc = 1;

            // Runs once per announced object; a number of 0 returns an empty collection without
            // touching the data.
            for (int i = 0; i < number; i++)
            {
                // An address precedes every element when the sequence bit is clear, and only the
                // first element when it is set.
                if (i == 0 || !sq)
                {
                    // Stops before a truncated address; position + ObjectAddressSize is where the
                    // address would end.
                    if (!applicationData.DataAvailable(position + ObjectAddressSize))
                    {
                        return applicationObjects;
                    }

                    // ParseData advances position past the address, so the element switch below
                    // starts on the first element byte.
                    objAddress = (uint)applicationData.ParseData(ref position, ObjectAddressSize);
                }

                // Non-sequence elements use their own address; sequence elements add their index
                // to the first one. Example: sq set, first address 200, i = 2 gives 200 + 2 * 1 =
                // 202.
                uint address = (uint)(!sq ? objAddress : objAddress + i * objAddressInc);

                // Each case first checks that its whole element, time tag included, is present,
                // then reads it while advancing position, so the next pass begins at the next
                // address or element.
                switch (typeIdent)
                {
                    #region Monitor direction

                    case TypeIdentification.M_SP_NA_1: // Single Point
                        {
                            // One byte carries the state in bit 0 together with the quality bits.
                            if (!applicationData.DataAvailable(position + 1))
                            {
                                return applicationObjects;
                            }

                            var valueData = applicationData.ParseUInt8Data(ref position);

                            // The value keeps bit 0 only with bit width 1, while DataQuality keeps
                            // the whole byte; example: 0x81 gives value 1 and DataQuality 0x81,
                            // and the builder combines both again through Siq.
                            pointData = new AseTypeData((long)(valueData & 1), 1);
                            pointData.DataQuality = valueData;
                            applicationObjects.Add(new IecAPObject(pointData, address));
                        }
                        break;

                    case TypeIdentification.M_SP_TA_1: // Single Point with time tag
                        {
                            // One status byte plus the three-byte time tag read by
                            // ParseApplicationTime, four bytes after the address.
                            if (!applicationData.DataAvailable(position + 1 + 3))
                            {
                                return applicationObjects;
                            }

                            var valueData = applicationData.ParseUInt8Data(ref position);

                            pointData = new AseTypeData((long)(valueData & 1), 1);
                            pointData.DataQuality = valueData;
                            // ParseApplicationTime advances position past the three time bytes and
                            // reports the invalid and substituted flags as TimeQualifiers bits in
                            // timeQuality.
                            pointData.Timestamp = ParseApplicationTime(applicationData, ref position, out uint timeQuality);
                            pointData.TimestampQuality = timeQuality;
                            pointData.TimestampType = TimestampType.Source;
                            applicationObjects.Add(new IecAPObject(pointData, address));
                        }
                        break;

                    case TypeIdentification.M_DP_NA_1: // Double Point
                        {
                            // One byte whose low two bits hold the state.
                            if (!applicationData.DataAvailable(position + 1))
                            {
                                return applicationObjects;
                            }

                            var valueData = applicationData.ParseUInt8Data(ref position);

                            // Masking with 3 keeps states 0 to 3 at bit width 2; example: 0x82
                            // gives value 2 and DataQuality 0x82, the full byte the builder passes
                            // to Diq.
                            pointData = new AseTypeData((long)(valueData & 3), 2);
                            pointData.DataQuality = valueData;
                            applicationObjects.Add(new IecAPObject(pointData, address));
                        }
                        break;

                    case TypeIdentification.M_DP_TA_1: // Double Point with time tag
                        {
                            // Status byte plus three time bytes.
                            if (!applicationData.DataAvailable(position + 1 + 3))
                            {
                                return applicationObjects;
                            }

                            var valueData = applicationData.ParseUInt8Data(ref position);

                            pointData = new AseTypeData((long)(valueData & 3), 2);
                            pointData.DataQuality = valueData;
                            // Same three-byte time handling as the single-point time case.
                            pointData.Timestamp = ParseApplicationTime(applicationData, ref position, out uint timeQuality);
                            pointData.TimestampQuality = timeQuality;
                            pointData.TimestampType = TimestampType.Source;
                            applicationObjects.Add(new IecAPObject(pointData, address));
                        }
                        break;

                    case TypeIdentification.M_ST_NA_1: // Step Position
                        {
                            // Two bytes: one with the step value and transient bit, then a quality
                            // byte.
                            if (!applicationData.DataAvailable(position + 2))
                            {
                                return applicationObjects;
                            }

                            // In this first byte the low seven bits are the step and bit 7 is the
                            // transient flag.
                            var valueData = applicationData.ParseUInt8Data(ref position);

                            // The step is taken unsigned, 0 to 127, with bit width 7.
                            pointData = new AseTypeData((long)(valueData & 127), 7);
                            // Quality combines the second byte with the transient bit (bit 7 of
                            // the first byte) moved to bit 8, where the builder reads it.
                            pointData.DataQuality = (ulong)(applicationData.ParseUInt8Data(ref position) | (valueData & 0x80) << 1);
                            applicationObjects.Add(new IecAPObject(pointData, address));
                        }
                        break;

                    case TypeIdentification.M_ST_TA_1: // Step Position with time tag
                        {
                            // Two element bytes followed by three time bytes.
                            if (!applicationData.DataAvailable(position + 2 + 3))
                            {
                                return applicationObjects;
                            }

                            var valueData = applicationData.ParseUInt8Data(ref position);

                            pointData = new AseTypeData((long)(valueData & 127), 7);
                            // Example: bytes 0x85 then 0x10 give value 5 and DataQuality 0x10 |
                            // (0x80 << 1) = 0x110; the builder reads bit 8 back as the transient
                            // flag.
                            pointData.DataQuality = (ulong)(applicationData.ParseUInt8Data(ref position) | (valueData & 0x80) << 1);
                            // The time follows the quality byte, so it must be read after both
                            // element bytes.
                            pointData.Timestamp = ParseApplicationTime(applicationData, ref position, out uint timeQuality);
                            pointData.TimestampQuality = timeQuality;
                            pointData.TimestampType = TimestampType.Source;
                            applicationObjects.Add(new IecAPObject(pointData, address));
                        }
                        break;

                    case TypeIdentification.M_BO_NA_1: // Bit string
                        {
                            // Four bit-string bytes then one quality byte.
                            if (!applicationData.DataAvailable(position + 5))
                            {
                                return applicationObjects;
                            }

                            // The 32 bits go into a long without sign extension, so a set top bit
                            // stays a positive value.
                            var valueData = applicationData.ParseUInt32Data(ref position);

                            pointData = new AseTypeData((long)valueData);
                            pointData.DataQuality = applicationData.ParseUInt8Data(ref position);
                            applicationObjects.Add(new IecAPObject(pointData, address));
                        }
                        break;

                    case TypeIdentification.M_BO_TA_1: // Bit string with time tag
                        {
                            // Five element bytes plus three time bytes.
                            if (!applicationData.DataAvailable(position + 5 + 3))
                            {
                                return applicationObjects;
                            }

                            var valueData = applicationData.ParseUInt32Data(ref position);

                            pointData = new AseTypeData((long)valueData);
                            pointData.DataQuality = applicationData.ParseUInt8Data(ref position);
                            pointData.Timestamp = ParseApplicationTime(applicationData, ref position, out uint timeQuality);
                            pointData.TimestampQuality = timeQuality;
                            pointData.TimestampType = TimestampType.Source;
                            applicationObjects.Add(new IecAPObject(pointData, address));
                        }
                        break;

                    case TypeIdentification.M_ME_NA_1: // Normalized
                        {
                            // Two-byte signed value plus one quality byte.
                            if (!applicationData.DataAvailable(position + 3))
                            {
                                return applicationObjects;
                            }

                            // The raw signed integer is stored, -32768 to 32767, without scaling
                            // to a fraction.
                            var valueData = applicationData.ParseInt16Data(ref position);

                            pointData = new AseTypeData((long)valueData);
                            pointData.DataQuality = applicationData.ParseUInt8Data(ref position);
                            applicationObjects.Add(new IecAPObject(pointData, address));
                        }
                        break;

                    case TypeIdentification.M_ME_TA_1: // Normalized with time tag
                        {
                            // Three element bytes plus three time bytes.
                            if (!applicationData.DataAvailable(position + 3 + 3))
                            {
                                return applicationObjects;
                            }

                            // Same value and quality reading as the untimed normalized case; the
                            // time follows them.
                            var valueData = applicationData.ParseInt16Data(ref position);

                            pointData = new AseTypeData((long)valueData);
                            pointData.DataQuality = applicationData.ParseUInt8Data(ref position);
                            pointData.Timestamp = ParseApplicationTime(applicationData, ref position, out uint timeQuality);
                            pointData.TimestampQuality = timeQuality;
                            pointData.TimestampType = TimestampType.Source;
                            applicationObjects.Add(new IecAPObject(pointData, address));
                        }
                        break;

                    case TypeIdentification.M_ME_NB_1: // Scale
                        {
                            // Two-byte signed value plus quality byte, the same layout as the
                            // normalized case.
                            if (!applicationData.DataAvailable(position + 3))
                            {
                                return applicationObjects;
                            }

                            // Stored as the raw signed 16-bit integer.
                            var valueData = applicationData.ParseInt16Data(ref position);

                            pointData = new AseTypeData((long)valueData);
                            pointData.DataQuality = applicationData.ParseUInt8Data(ref position);
                            applicationObjects.Add(new IecAPObject(pointData, address));
                        }
                        break;

                    case TypeIdentification.M_ME_TB_1: // Scale with time tag
                        {
                            // Three element bytes plus three time bytes.
                            if (!applicationData.DataAvailable(position + 3 + 3))
                            {
                                return applicationObjects;
                            }

                            var valueData = applicationData.ParseInt16Data(ref position);

                            pointData = new AseTypeData((long)valueData);
                            pointData.DataQuality = applicationData.ParseUInt8Data(ref position);
                            pointData.Timestamp = ParseApplicationTime(applicationData, ref position, out uint timeQuality);
                            pointData.TimestampQuality = timeQuality;
                            pointData.TimestampType = TimestampType.Source;
                            applicationObjects.Add(new IecAPObject(pointData, address));
                        }
                        break;

                    case TypeIdentification.M_ME_NC_1: // Float
                        {
                            // Four-byte float plus one quality byte.
                            if (!applicationData.DataAvailable(position + 5))
                            {
                                return applicationObjects;
                            }

                            var valueData = applicationData.ParseFloatingPoint32Data(ref position);

                            // The float is widened to double; the builder narrows it back to
                            // float, so a parsed value builds back bit for bit.
                            pointData = new AseTypeData((double)valueData);
                            pointData.DataQuality = applicationData.ParseUInt8Data(ref position);
                            applicationObjects.Add(new IecAPObject(pointData, address));
                        }
                        break;

                    case TypeIdentification.M_ME_TC_1: // Float with time tag
                        {
                            // Five element bytes plus three time bytes.
                            if (!applicationData.DataAvailable(position + 5 + 3))
                            {
                                return applicationObjects;
                            }

                            var valueData = applicationData.ParseFloatingPoint32Data(ref position);

                            pointData = new AseTypeData((double)valueData);
                            pointData.DataQuality = applicationData.ParseUInt8Data(ref position);
                            pointData.Timestamp = ParseApplicationTime(applicationData, ref position, out uint timeQuality);
                            pointData.TimestampQuality = timeQuality;
                            pointData.TimestampType = TimestampType.Source;
                            applicationObjects.Add(new IecAPObject(pointData, address));
                        }
                        break;

                    case TypeIdentification.M_IT_NA_1: // Integrated totals
                        {
                            // Four-byte counter plus the quality byte the builder later writes
                            // through Bcr.
                            if (!applicationData.DataAvailable(position + 5))
                            {
                                return applicationObjects;
                            }

                            // The counter is read as a signed 32-bit value and kept in a long.
                            var valueData = applicationData.ParseInt32IntData(ref position);

                            pointData = new AseTypeData((long)valueData);
                            pointData.DataQuality = applicationData.ParseUInt8Data(ref position);
                            applicationObjects.Add(new IecAPObject(pointData, address));
                        }
                        break;

                    case TypeIdentification.M_IT_TA_1: // Integrated totals with time tag
                        {
                            // Five element bytes plus three time bytes.
                            if (!applicationData.DataAvailable(position + 5 + 3))
                            {
                                return applicationObjects;
                            }

                            var valueData = applicationData.ParseInt32IntData(ref position);

                            pointData = new AseTypeData((long)valueData);
                            pointData.DataQuality = applicationData.ParseUInt8Data(ref position);
                            pointData.Timestamp = ParseApplicationTime(applicationData, ref position, out uint timeQuality);
                            pointData.TimestampQuality = timeQuality;
                            pointData.TimestampType = TimestampType.Source;
                            applicationObjects.Add(new IecAPObject(pointData, address));
                        }
                        break;

                    case TypeIdentification.M_EP_TA_1: // Protection event
                        {
                            // One event byte, a two-byte elapsed time and a three-byte time tag:
                            // six bytes.
                            if (!applicationData.DataAvailable(position + 3 + 3))
                            {
                                return applicationObjects;
                            }

                            var spiData = applicationData.ParseUInt8Data(ref position);
                            // The event state is the low two bits of the first byte, bit width 2.
                            pointData = new AseTypeData((long)(spiData & 3), 2);

                            var elapsedTime = applicationData.ParseUInt16Data(ref position);
                            // Event byte and elapsed time share DataQuality; the builder takes the
                            // event byte from the low byte and the elapsed time from HIWord of
                            // LOValue, so the round trip depends on MakeValue placing its
                            // arguments where those read them.
                            pointData.DataQuality = (ulong)AseBitArray.MakeValue((ushort)spiData, elapsedTime);
                            pointData.Timestamp = ParseApplicationTime(applicationData, ref position, out uint timeQuality);
                            pointData.TimestampQuality = timeQuality;
                            pointData.TimestampType = TimestampType.Source;
                            applicationObjects.Add(new IecAPObject(pointData, address));
                        }
                        break;

                    case TypeIdentification.M_EP_TB_1: // Packed start events of protection equipment
                        {
                            // Two 16-bit fields plus three time bytes: seven bytes.
                            if (!applicationData.DataAvailable(position + 4 + 3))
                            {
                                return applicationObjects;
                            }

                            // No process value: both fields are carried in DataQuality only.
                            pointData = new AseTypeData();

                            var spes = applicationData.ParseUInt16Data(ref position);
                            var qpes = applicationData.ParseUInt16Data(ref position);

                            // The builder writes LOWord then HIWord of LOValue(quality), matching
                            // the order of the two reads above when MakeValue puts its first
                            // argument in the low word.
                            pointData.DataQuality = (ulong)AseBitArray.MakeValue(spes, qpes);
                            pointData.Timestamp = ParseApplicationTime(applicationData, ref position, out uint timeQuality);
                            pointData.TimestampQuality = timeQuality;
                            pointData.TimestampType = TimestampType.Source;
                            applicationObjects.Add(new IecAPObject(pointData, address));
                        }
                        break;

                    case TypeIdentification.M_EP_TC_1: // Packed output circuit info of protection equipment
                        {
                            // Two 16-bit fields plus three time bytes, as in the start-events
                            // case.
                            if (!applicationData.DataAvailable(position + 4 + 3))
                            {
                                return applicationObjects;
                            }

                            // Again no process value; the two fields travel in DataQuality.
                            pointData = new AseTypeData();

                            var oci = applicationData.ParseUInt16Data(ref position);
                            var qoci = applicationData.ParseUInt16Data(ref position);

                            // Packed with the same MakeValue order as the start events, so the
                            // builder writes them back in read order.
                            pointData.DataQuality = (ulong)AseBitArray.MakeValue(oci, qoci);
                            pointData.Timestamp = ParseApplicationTime(applicationData, ref position, out uint timeQuality);
                            pointData.TimestampQuality = timeQuality;
                            pointData.TimestampType = TimestampType.Source;
                            applicationObjects.Add(new IecAPObject(pointData, address));
                        }
                        break;

                    case TypeIdentification.M_PS_NA_1: // Packed single-point with change detection
                        {
                            // Two 16-bit words and a quality byte: five bytes.
                            if (!applicationData.DataAvailable(position + 5))
                            {
                                return applicationObjects;
                            }

                            var status = applicationData.ParseUInt16Data(ref position);
                            var change = applicationData.ParseUInt16Data(ref position);

                            // Status and change words stay together in McdData with bit width 16;
                            // the builder reads them back through Status.Data.Data and
                            // Change.Data.Data.
                            pointData = new AseTypeData(new McdData((uint)status, (uint)change), 16);
                            pointData.DataQuality = applicationData.ParseUInt8Data(ref position);
                            applicationObjects.Add(new IecAPObject(pointData, address));
                        }
                        break;

                    case TypeIdentification.M_ME_ND_1: // Normalized no quality
                        {
                            // Only two value bytes: this type has no quality byte.
                            if (!applicationData.DataAvailable(position + 2))
                            {
                                return applicationObjects;
                            }

                            var valueData = applicationData.ParseInt16Data(ref position);

                            // DataQuality is left unset, and the builder writes nothing but the
                            // value for this type.
                            pointData = new AseTypeData((long)valueData, 16);
                            applicationObjects.Add(new IecAPObject(pointData, address));
                        }
                        break;

                    case TypeIdentification.M_SP_TB_1: // Single with CP56Time2a
                        {
                            // One status byte plus the seven-byte CP56Time2a.
                            if (!applicationData.DataAvailable(position + 1 + 7))
                            {
                                return applicationObjects;
                            }

                            var valueData = applicationData.ParseUInt8Data(ref position);

                            pointData = new AseTypeData((long)(valueData & 1), 1);
                            pointData.DataQuality = valueData;
                            // ParseApplicationDateTime reads the seven bytes and returns the
                            // invalid and substituted flags in timeQuality; the daylight-saving
                            // flag it reads is not kept.
                            pointData.Timestamp = ParseApplicationDateTime(applicationData, ref position, out uint timeQuality);
                            pointData.TimestampQuality = timeQuality;
                            applicationObjects.Add(new IecAPObject(pointData, address));
                        }
                        break;

                    case TypeIdentification.M_DP_TB_1: // Double with CP56Time2a
                        {
                            // Status byte plus seven time bytes.
                            if (!applicationData.DataAvailable(position + 1 + 7))
                            {
                                return applicationObjects;
                            }

                            var valueData = applicationData.ParseUInt8Data(ref position);

                            // Same state and quality split as the untimed double point.
                            pointData = new AseTypeData((long)(valueData & 3), 2);
                            pointData.DataQuality = valueData;
                            pointData.Timestamp = ParseApplicationDateTime(applicationData, ref position, out uint timeQuality);
                            pointData.TimestampQuality = timeQuality;
                            applicationObjects.Add(new IecAPObject(pointData, address));
                        }
                        break;

                    case TypeIdentification.M_ST_TB_1: // Step position with CP56Time2a
                        {
                            // Two element bytes plus seven time bytes.
                            if (!applicationData.DataAvailable(position + 2 + 7))
                            {
                                return applicationObjects;
                            }

                            var valueData = applicationData.ParseUInt8Data(ref position);

                            pointData = new AseTypeData((long)(valueData & 127), 7);
                            // Same quality and transient packing as the short-time step case, so
                            // bit 8 again holds the transient flag.
                            pointData.DataQuality = (ulong)(applicationData.ParseUInt8Data(ref position) | (valueData & 0x80) << 1);
                            pointData.Timestamp = ParseApplicationDateTime(applicationData, ref position, out uint timeQuality);
                            pointData.TimestampQuality = timeQuality;
                            applicationObjects.Add(new IecAPObject(pointData, address));
                        }
                        break;

                    case TypeIdentification.M_BO_TB_1: // Bit string with CP56Time2a
                        {
                            // Four bit-string bytes, one quality byte and seven time bytes:
                            // twelve.
                            if (!applicationData.DataAvailable(position + 5 + 7))
                            {
                                return applicationObjects;
                            }

                            var valueData = applicationData.ParseUInt32Data(ref position);

                            // Unsigned 32 bits kept in a long, as in the untimed bit string.
                            pointData = new AseTypeData((long)valueData);
                            pointData.DataQuality = applicationData.ParseUInt8Data(ref position);
                            pointData.Timestamp = ParseApplicationDateTime(applicationData, ref position, out uint timeQuality);
                            pointData.TimestampQuality = timeQuality;
                            applicationObjects.Add(new IecAPObject(pointData, address));
                        }
                        break;

                    case TypeIdentification.M_ME_TD_1: // Normalized with CP56Time2a
                        {
                            // Two value bytes, one quality byte and seven time bytes.
                            if (!applicationData.DataAvailable(position + 3 + 7))
                            {
                                return applicationObjects;
                            }

                            var valueData = applicationData.ParseInt16Data(ref position);

                            pointData = new AseTypeData((long)valueData);
                            pointData.DataQuality = applicationData.ParseUInt8Data(ref position);
                            // The long time is read after the quality byte.
                            pointData.Timestamp = ParseApplicationDateTime(applicationData, ref position, out uint timeQuality);
                            pointData.TimestampQuality = timeQuality;
                            applicationObjects.Add(new IecAPObject(pointData, address));
                        }
                        break;

                    case TypeIdentification.M_ME_TE_1: // Scaled with CP56Time2a
                        {
                            // Two value bytes, quality byte and seven time bytes, as for the
                            // normalized variant.
                            if (!applicationData.DataAvailable(position + 3 + 7))
                            {
                                return applicationObjects;
                            }

                            var valueData = applicationData.ParseInt16Data(ref position);

                            pointData = new AseTypeData((long)valueData);
                            pointData.DataQuality = applicationData.ParseUInt8Data(ref position);
                            pointData.Timestamp = ParseApplicationDateTime(applicationData, ref position, out uint timeQuality);
                            pointData.TimestampQuality = timeQuality;
                            applicationObjects.Add(new IecAPObject(pointData, address));
                        }
                        break;

                    case TypeIdentification.M_ME_TF_1: // Float with CP56Time2a
                        {
                            // Four float bytes, quality byte and seven time bytes.
                            if (!applicationData.DataAvailable(position + 5 + 7))
                            {
                                return applicationObjects;
                            }

                            var valueData = applicationData.ParseFloatingPoint32Data(ref position);

                            // Widened to double for storage; the builder narrows it back.
                            pointData = new AseTypeData((double)valueData);
                            pointData.DataQuality = applicationData.ParseUInt8Data(ref position);
                            pointData.Timestamp = ParseApplicationDateTime(applicationData, ref position, out uint timeQuality);
                            pointData.TimestampQuality = timeQuality;
                            applicationObjects.Add(new IecAPObject(pointData, address));
                        }
                        break;

                    case TypeIdentification.M_IT_TB_1: // Integrated totals with CP56Time2a
                        {
                            // Four counter bytes, quality byte and seven time bytes.
                            if (!applicationData.DataAvailable(position + 5 + 7))
                            {
                                return applicationObjects;
                            }

                            var valueData = applicationData.ParseInt32IntData(ref position);

                            // Signed 32-bit counter stored as long.
                            pointData = new AseTypeData((long)valueData);
                            pointData.DataQuality = applicationData.ParseUInt8Data(ref position);
                            pointData.Timestamp = ParseApplicationDateTime(applicationData, ref position, out uint timeQuality);
                            pointData.TimestampQuality = timeQuality;
                            applicationObjects.Add(new IecAPObject(pointData, address));
                        }
                        break;

                    case TypeIdentification.M_EP_TD_1: // Protection event with CP56Time2a
                        {
                            // Event byte, two-byte elapsed time and seven time bytes: ten.
                            if (!applicationData.DataAvailable(position + 3 + 7))
                            {
                                return applicationObjects;
                            }

                            var spiData = applicationData.ParseUInt8Data(ref position);
                            pointData = new AseTypeData((long)(spiData & 3), 2);

                            var elapsedTime = applicationData.ParseUInt16Data(ref position);
                            // Packed as in the short-time protection event, so the builder unpacks
                            // both parts the same way.
                            pointData.DataQuality = (ulong)AseBitArray.MakeValue((ushort)spiData, elapsedTime);
                            pointData.Timestamp = ParseApplicationDateTime(applicationData, ref position, out uint timeQuality);
                            pointData.TimestampQuality = timeQuality;
                            applicationObjects.Add(new IecAPObject(pointData, address));
                        }
                        break;

                    case TypeIdentification.M_EP_TE_1: // Packed start events of protection equipment with CP56Time2a
                        {
                            // Two 16-bit fields plus seven time bytes.
                            if (!applicationData.DataAvailable(position + 4 + 7))
                            {
                                return applicationObjects;
                            }

                            pointData = new AseTypeData();

                            var spes = applicationData.ParseUInt16Data(ref position);
                            var qpes = applicationData.ParseUInt16Data(ref position);

                            // Same MakeValue packing and order as the short-time start events.
                            pointData.DataQuality = (ulong)AseBitArray.MakeValue(spes, qpes);
                            pointData.Timestamp = ParseApplicationDateTime(applicationData, ref position, out uint timeQuality);
                            pointData.TimestampQuality = timeQuality;
                            applicationObjects.Add(new IecAPObject(pointData, address));
                        }
                        break;

                    case TypeIdentification.M_EP_TF_1: // Packed output circuit info of protection equipment with CP56Time2a
                        {
                            // Two 16-bit fields plus seven time bytes.
                            if (!applicationData.DataAvailable(position + 4 + 7))
                            {
                                return applicationObjects;
                            }

                            pointData = new AseTypeData();

                            var oci = applicationData.ParseUInt16Data(ref position);
                            var qoci = applicationData.ParseUInt16Data(ref position);

                            // Packed in read order, matching what the builder writes back.
                            pointData.DataQuality = (ulong)AseBitArray.MakeValue(oci, qoci);
                            pointData.Timestamp = ParseApplicationDateTime(applicationData, ref position, out uint timeQuality);
                            pointData.TimestampQuality = timeQuality;
                            applicationObjects.Add(new IecAPObject(pointData, address));
                        }
                        break;

                    #endregion Monitor direction

                    #region Control direction

                    case TypeIdentification.C_SC_NA_1: // Single command
                        {
                            // One command byte follows the address.
                            if (!applicationData.DataAvailable(position + 1))
                            {
                                return applicationObjects;
                            }

                            var valueData = applicationData.ParseUInt8Data(ref position);

                            // Bit 0 is the command state; DataQuality keeps the whole byte so the
                            // builder can recover the Qoc part of it through Sco.
                            pointData = new AseTypeData((long)(valueData & 1), 1);
                            pointData.DataQuality = valueData;
                            applicationObjects.Add(new IecAPObject(pointData, address));
                        }
                        break;

                    case TypeIdentification.C_DC_NA_1: // Double command
                        {
                            // One command byte.
                            if (!applicationData.DataAvailable(position + 1))
                            {
                                return applicationObjects;
                            }

                            var valueData = applicationData.ParseUInt8Data(ref position);

                            // The low two bits are the command state; the full byte stays in
                            // DataQuality for the builder's Dco.
                            pointData = new AseTypeData((long)(valueData & 3), 2);
                            pointData.DataQuality = valueData;
                            applicationObjects.Add(new IecAPObject(pointData, address));
                        }
                        break;

                    case TypeIdentification.C_RC_NA_1: // Regulating step command
                        {
                            // One command byte.
                            if (!applicationData.DataAvailable(position + 1))
                            {
                                return applicationObjects;
                            }

                            var valueData = applicationData.ParseUInt8Data(ref position);

                            // Same two-bit split as the double command; the builder uses Rco on
                            // the stored byte.
                            pointData = new AseTypeData((long)(valueData & 3), 2);
                            pointData.DataQuality = valueData;
                            applicationObjects.Add(new IecAPObject(pointData, address));
                        }
                        break;

                    case TypeIdentification.C_SE_NA_1: // Set-point command, normalized value
                        {
                            // Two value bytes plus one qualifier byte.
                            if (!applicationData.DataAvailable(position + 3))
                            {
                                return applicationObjects;
                            }

                            // The set-point is kept as the raw signed 16-bit integer.
                            var valueData = applicationData.ParseInt16Data(ref position);

                            pointData = new AseTypeData((long)valueData);
                            pointData.DataQuality = applicationData.ParseUInt8Data(ref position); // This is a Qos qualifier
                            applicationObjects.Add(new IecAPObject(pointData, address));
                        }
                        break;

                    case TypeIdentification.C_SE_NB_1: // Set-point command, scaled value
                        {
                            // Two value bytes plus one qualifier byte.
                            if (!applicationData.DataAvailable(position + 3))
                            {
                                return applicationObjects;
                            }

                            var valueData = applicationData.ParseInt16Data(ref position);

                            pointData = new AseTypeData((long)valueData);
                            pointData.DataQuality = applicationData.ParseUInt8Data(ref position); // This is a Qos qualifier
                            applicationObjects.Add(new IecAPObject(pointData, address));
                        }
                        break;

                    case TypeIdentification.C_SE_NC_1: // Set-point command, short floating point number
                        {
                            // Four float bytes plus one qualifier byte.
                            if (!applicationData.DataAvailable(position + 5))
                            {
                                return applicationObjects;
                            }

                            var valueData = applicationData.ParseFloatingPoint32Data(ref position);

                            // Widened to double; the builder narrows it back to float.
                            pointData = new AseTypeData((double)valueData);
                            pointData.DataQuality = applicationData.ParseUInt8Data(ref position); // This is a Qos qualifier
                            applicationObjects.Add(new IecAPObject(pointData, address));
                        }
                        break;

                    case TypeIdentification.C_BO_NA_1: // Bit string 32 bit
                        {
                            // Four bytes only: no qualifier follows a 32-bit bit-string command.
                            if (!applicationData.DataAvailable(position + 4))
                            {
                                return applicationObjects;
                            }

                            var valueData = applicationData.ParseUInt32Data(ref position);

                            // Stored unsigned in a long; DataQuality stays unset because the wire
                            // has nothing for it.
                            pointData = new AseTypeData((long)valueData);
                            applicationObjects.Add(new IecAPObject(pointData, address));
                        }
                        break;

                    case TypeIdentification.C_SC_TA_1: // Single command with CP56Time2a
                        {
                            // Command byte plus seven time bytes.
                            if (!applicationData.DataAvailable(position + 1 + 7))
                            {
                                return applicationObjects;
                            }

                            var valueData = applicationData.ParseUInt8Data(ref position);

                            // Same state and full-byte handling as the untimed single command.
                            pointData = new AseTypeData((long)(valueData & 1), 1);
                            pointData.DataQuality = valueData;
                            pointData.Timestamp = ParseApplicationDateTime(applicationData, ref position, out uint timeQuality);
                            pointData.TimestampQuality = timeQuality;
                            applicationObjects.Add(new IecAPObject(pointData, address));
                        }
                        break;

                    case TypeIdentification.C_DC_TA_1: // Double command with CP56Time2a
                        {
                            // Command byte plus seven time bytes.
                            if (!applicationData.DataAvailable(position + 1 + 7))
                            {
                                return applicationObjects;
                            }

                            var valueData = applicationData.ParseUInt8Data(ref position);

                            pointData = new AseTypeData((long)(valueData & 3), 2);
                            pointData.DataQuality = valueData;
                            pointData.Timestamp = ParseApplicationDateTime(applicationData, ref position, out uint timeQuality);
                            pointData.TimestampQuality = timeQuality;
                            applicationObjects.Add(new IecAPObject(pointData, address));
                        }
                        break;

                    case TypeIdentification.C_RC_TA_1: // Regulating step command with CP56Time2a
                        {
                            // Command byte plus seven time bytes.
                            if (!applicationData.DataAvailable(position + 1 + 7))
                            {
                                return applicationObjects;
                            }

                            var valueData = applicationData.ParseUInt8Data(ref position);

                            pointData = new AseTypeData((long)(valueData & 3), 2);
                            pointData.DataQuality = valueData;
                            pointData.Timestamp = ParseApplicationDateTime(applicationData, ref position, out uint timeQuality);
                            pointData.TimestampQuality = timeQuality;
                            applicationObjects.Add(new IecAPObject(pointData, address));
                        }
                        break;

                    case TypeIdentification.C_SE_TA_1: // Set-point command, normalized value with CP56Time2a
                        {
                            // Two value bytes, qualifier byte and seven time bytes.
                            if (!applicationData.DataAvailable(position + 3 + 7))
                            {
                                return applicationObjects;
                            }

                            var valueData = applicationData.ParseInt16Data(ref position);

                            pointData = new AseTypeData((long)valueData);
                            pointData.DataQuality = applicationData.ParseUInt8Data(ref position); // This is a Qos qualifier
                            // The time follows the qualifier byte.
                            pointData.Timestamp = ParseApplicationDateTime(applicationData, ref position, out uint timeQuality);
                            pointData.TimestampQuality = timeQuality;
                            applicationObjects.Add(new IecAPObject(pointData, address));
                        }
                        break;

                    case TypeIdentification.C_SE_TB_1: // Set-point command, scaled value with CP56Time2a
                        {
                            // Two value bytes, qualifier byte and seven time bytes.
                            if (!applicationData.DataAvailable(position + 3 + 7))
                            {
                                return applicationObjects;
                            }

                            var valueData = applicationData.ParseInt16Data(ref position);

                            pointData = new AseTypeData((long)valueData);
                            pointData.DataQuality = applicationData.ParseUInt8Data(ref position); // This is a Qos qualifier
                            pointData.Timestamp = ParseApplicationDateTime(applicationData, ref position, out uint timeQuality);
                            pointData.TimestampQuality = timeQuality;
                            applicationObjects.Add(new IecAPObject(pointData, address));
                        }
                        break;

                    case TypeIdentification.C_SE_TC_1: // Set-point command, short floating point number with CP56Time2a
                        {
                            // Four float bytes, qualifier byte and seven time bytes.
                            if (!applicationData.DataAvailable(position + 5 + 7))
                            {
                                return applicationObjects;
                            }

                            var valueData = applicationData.ParseFloatingPoint32Data(ref position);

                            pointData = new AseTypeData((double)valueData);
                            pointData.DataQuality = applicationData.ParseUInt8Data(ref position); // This is a Qos qualifier
                            pointData.Timestamp = ParseApplicationDateTime(applicationData, ref position, out uint timeQuality);
                            pointData.TimestampQuality = timeQuality;
                            applicationObjects.Add(new IecAPObject(pointData, address));
                        }
                        break;

                    case TypeIdentification.C_BO_TA_1: // Bit string 32 bit with CP56Time2a
                        {
                            // Four bytes plus seven: the time follows the bit string directly,
                            // with no qualifier byte between.
                            if (!applicationData.DataAvailable(position + 4 + 7))
                            {
                                return applicationObjects;
                            }

                            var valueData = applicationData.ParseUInt32Data(ref position);

                            pointData = new AseTypeData((long)valueData);
                            // No DataQuality is set, matching the builder, which writes none for
                            // this type.
                            pointData.Timestamp = ParseApplicationDateTime(applicationData, ref position, out uint timeQuality);
                            pointData.TimestampQuality = timeQuality;
                            applicationObjects.Add(new IecAPObject(pointData, address));
                        }
                        break;

                    #endregion Control direction

                    #region System information

                    case TypeIdentification.M_EI_NA_1: // End of initialization
                        {
                            // One byte after the address, kept whole in DataQuality.
                            if (!applicationData.DataAvailable(position + 1))
                            {
                                return applicationObjects;
                            }

                            var valueData = applicationData.ParseUInt8Data(ref position);

                            // An empty AseTypeData: this type has no process value, only the byte
                            // in DataQuality, which the builder writes back unchanged.
                            pointData = new AseTypeData();
                            pointData.DataQuality = valueData;
                            applicationObjects.Add(new IecAPObject(pointData, address));
                        }
                        break;

                    case TypeIdentification.C_IC_NA_1: // Interrogation command
                        {
                            // One qualifier byte.
                            if (!applicationData.DataAvailable(position + 1))
                            {
                                return applicationObjects;
                            }

                            var valueData = applicationData.ParseUInt8Data(ref position);

                            // Only the qualifier byte is kept, in DataQuality.
                            pointData = new AseTypeData();
                            pointData.DataQuality = valueData;
                            applicationObjects.Add(new IecAPObject(pointData, address));
                        }
                        break;

                    case TypeIdentification.C_CI_NA_1: // Counter interrogation command
                        {
                            // One qualifier byte.
                            if (!applicationData.DataAvailable(position + 1))
                            {
                                return applicationObjects;
                            }

                            var valueData = applicationData.ParseUInt8Data(ref position);

                            // As for the interrogation command, the byte travels in DataQuality.
                            pointData = new AseTypeData();
                            pointData.DataQuality = valueData;
                            applicationObjects.Add(new IecAPObject(pointData, address));
                        }
                        break;

                    // A read command has no element after its address, so its object carries the
                    // address only.
                    case TypeIdentification.C_RD_NA_1: // Read command
                        // The address was already checked and read above, so no further length
                        // test is needed here.
                        applicationObjects.Add(new IecAPObject(new AseTypeData(), address));
                        break;

                    case TypeIdentification.C_CS_NA_1: // Clock synchronization command
                        {
                            // Only the seven-byte time follows the address.
                            if (!applicationData.DataAvailable(position + 7))
                            {
                                return applicationObjects;
                            }

                            pointData = new AseTypeData();
                            // The time is the whole payload; value and DataQuality stay empty.
                            pointData.Timestamp = ParseApplicationDateTime(applicationData, ref position, out uint timeQuality);
                            pointData.TimestampQuality = timeQuality;
                            applicationObjects.Add(new IecAPObject(pointData, address));
                        }
                        break;

                    case TypeIdentification.C_TS_NA_1: // Test command
                        {
                            // Two pattern bytes follow the address.
                            if (!applicationData.DataAvailable(position + 2))
                            {
                                return applicationObjects;
                            }

                            // The test pattern is kept in DataQuality, as for C_TS_TA_1.
                            var testPattern = applicationData.ParseUInt16Data(ref position);

                            pointData = new AseTypeData();
                            pointData.DataQuality = testPattern;
                            applicationObjects.Add(new IecAPObject(pointData, address));
                        }
                        break;

                    case TypeIdentification.C_RP_NA_1: // Reset process command
                        {
                            // One qualifier byte.
                            if (!applicationData.DataAvailable(position + 1))
                            {
                                return applicationObjects;
                            }

                            var valueData = applicationData.ParseUInt8Data(ref position);

                            pointData = new AseTypeData(); // QRP
                            pointData.DataQuality = valueData;
                            applicationObjects.Add(new IecAPObject(pointData, address));
                        }
                        break;

                    case TypeIdentification.C_CD_NA_1: // Delay acquisition command
                        {
                            // Two delay bytes follow the address.
                            if (!applicationData.DataAvailable(position + 2))
                            {
                                return applicationObjects;
                            }

                            // Read unsigned, 0 to 65535, and kept in DataQuality, which the
                            // builder writes back as two bytes.
                            uint delay = applicationData.ParseUInt16Data(ref position);

                            pointData = new AseTypeData();
                            pointData.DataQuality = delay;
                            applicationObjects.Add(new IecAPObject(pointData, address));
                        }
                        break;

                    case TypeIdentification.C_TS_TA_1: // Test command with CP56Time2a
                        {
                            // Two pattern bytes plus seven time bytes.
                            if (!applicationData.DataAvailable(position + 2 + 7))
                            {
                                return applicationObjects;
                            }

                            // The pattern goes into DataQuality as in the untimed test command,
                            // and the time follows it.
                            var testPattern = applicationData.ParseUInt16Data(ref position);

                            pointData = new AseTypeData();
                            pointData.DataQuality = testPattern;
                            pointData.Timestamp = ParseApplicationDateTime(applicationData, ref position, out uint timeQuality);
                            pointData.TimestampQuality = timeQuality;
                            applicationObjects.Add(new IecAPObject(pointData, address));
                        }
                        break;

                    case TypeIdentification.P_ME_NA_1: // Parameter of measured value, normalized value
                        {
                            // Two value bytes plus one qualifier byte.
                            if (!applicationData.DataAvailable(position + 3))
                            {
                                return applicationObjects;
                            }

                            // Raw signed 16-bit parameter value.
                            var parameterValue = applicationData.ParseInt16Data(ref position);

                            pointData = new AseTypeData((long)parameterValue);
                            // The qualifier byte is kept in DataQuality and written back as it is
                            // by the builder.
                            pointData.DataQuality = applicationData.ParseUInt8Data(ref position);
                            applicationObjects.Add(new IecAPObject(pointData, address));
                        }
                        break;

                    case TypeIdentification.P_ME_NB_1: // Parameter of measured value, scaled value
                        {
                            // Two value bytes plus one qualifier byte.
                            if (!applicationData.DataAvailable(position + 3))
                            {
                                return applicationObjects;
                            }

                            var parameterValue = applicationData.ParseInt16Data(ref position);

                            pointData = new AseTypeData((long)parameterValue);
                            pointData.DataQuality = applicationData.ParseUInt8Data(ref position);
                            applicationObjects.Add(new IecAPObject(pointData, address));
                        }
                        break;

                    case TypeIdentification.P_ME_NC_1: // Parameter of measured value, short floating point number
                        {
                            // Four float bytes plus one qualifier byte.
                            if (!applicationData.DataAvailable(position + 5))
                            {
                                return applicationObjects;
                            }

                            var parameterValue = applicationData.ParseFloatingPoint32Data(ref position);

                            // Widened to double; the builder narrows it back to float.
                            pointData = new AseTypeData((double)parameterValue);
                            pointData.DataQuality = applicationData.ParseUInt8Data(ref position);
                            applicationObjects.Add(new IecAPObject(pointData, address));
                        }
                        break;

                    case TypeIdentification.P_AC_NA_1: // Parameter activation
                        {
                            // One qualifier byte.
                            if (!applicationData.DataAvailable(position + 1))
                            {
                                return applicationObjects;
                            }

                            var valueData = applicationData.ParseUInt8Data(ref position);

                            // No value; only the byte in DataQuality is kept.
                            pointData = new AseTypeData();
                            pointData.DataQuality = valueData;
                            applicationObjects.Add(new IecAPObject(pointData, address));
                        }
                        break;

                    #endregion System information

                    #region File transfer

                    case TypeIdentification.F_FR_NA_1: // File ready
                        {
                            // Six bytes: two-byte name, three-byte length and one qualifier byte.
                            if (!applicationData.DataAvailable(position + 6))
                            {
                                return applicationObjects;
                            }

                            IecFileOperation fileOperation;

                            // The number is cast straight to FileNames, so a value with no
                            // matching member is kept as its number.
                            var fileName = (FileNames)applicationData.ParseUInt16Data(ref position);
                            // The length is a 24-bit unsigned field, 0 to 16777215.
                            var fileLength = (uint)applicationData.ParseData(ref position, 3);
                            var fileQualifier = applicationData.ParseUInt8Data(ref position);

                            pointData = new AseTypeData();
                            // The qualifier byte is the only thing in DataQuality; name and length
                            // go into the file operation.
                            pointData.DataQuality = fileQualifier;

                            // The two-argument form records name and length without a section.
                            fileOperation = new IecFileOperation(fileName, fileLength);

                            applicationObjects.Add(new IecAPObject(pointData, address, fileOperation));
                        }
                        break;

                    case TypeIdentification.F_SR_NA_1: // Section ready
                        {
                            // Seven bytes: name 2, section 1, length 3, qualifier 1.
                            if (!applicationData.DataAvailable(position + 7))
                            {
                                return applicationObjects;
                            }

                            IecFileOperation fileOperation;

                            var fileName = (FileNames)applicationData.ParseUInt16Data(ref position);
                            var sectionName = applicationData.ParseUInt8Data(ref position);
                            // 24-bit section length, read after the one-byte section name.
                            var sectionLength = (uint)applicationData.ParseData(ref position, 3);
                            var fileQualifier = applicationData.ParseUInt8Data(ref position);

                            pointData = new AseTypeData();
                            pointData.DataQuality = fileQualifier;

                            // The three-argument form carries the section and its length.
                            fileOperation = new IecFileOperation(fileName, sectionName, sectionLength);

                            applicationObjects.Add(new IecAPObject(pointData, address, fileOperation));
                        }
                        break;

                    case TypeIdentification.F_SC_NA_1: // Call directory, select file, call file, call section
                        {
                            // Four bytes: name 2, section 1, qualifier 1.
                            if (!applicationData.DataAvailable(position + 4))
                            {
                                return applicationObjects;
                            }

                            IecFileOperation fileOperation;

                            var fileName = (FileNames)applicationData.ParseUInt16Data(ref position);
                            byte sectionName = applicationData.ParseUInt8Data(ref position);
                            // The last byte is kept in DataQuality, from where the builder writes
                            // it back.
                            byte SCQ = applicationData.ParseUInt8Data(ref position);

                            pointData = new AseTypeData();
                            pointData.DataQuality = SCQ;

                            // No length travels in this type, so 0 is stored.
                            fileOperation = new IecFileOperation(fileName, sectionName, 0u);

                            applicationObjects.Add(new IecAPObject(pointData, address, fileOperation));
                        }
                        break;

                    case TypeIdentification.F_LS_NA_1: // Last section, last segment
                        {
                            // Five bytes: two-byte name, one-byte section and a two-byte tail.
                            if (!applicationData.DataAvailable(position + 5))
                            {
                                return applicationObjects;
                            }

                            IecFileOperation fileOperation;

                            var fileName = (FileNames)applicationData.ParseUInt16Data(ref position);
                            var sectionName = applicationData.ParseUInt8Data(ref position);
                            // The two bytes after the section are read as one 16-bit value and
                            // kept whole in DataQuality; the builder writes them back as one
                            // 16-bit value.
                            var LSQ = applicationData.ParseUInt16Data(ref position);

                            pointData = new AseTypeData();
                            pointData.DataQuality = LSQ;

                            // No length is carried, so 0 is stored.
                            fileOperation = new IecFileOperation(fileName, sectionName, 0u);

                            applicationObjects.Add(new IecAPObject(pointData, address, fileOperation));
                        }
                        break;

                    case TypeIdentification.F_AF_NA_1: // Ack file, ack section
                        {
                            // Four bytes: name 2, section 1, qualifier 1.
                            if (!applicationData.DataAvailable(position + 4))
                            {
                                return applicationObjects;
                            }

                            IecFileOperation fileOperation;

                            var fileName = (FileNames)applicationData.ParseUInt16Data(ref position);
                            var sectionName = applicationData.ParseUInt8Data(ref position);
                            // Kept in DataQuality for the builder to write back as one byte.
                            var AFQ = applicationData.ParseUInt8Data(ref position);

                            pointData = new AseTypeData();
                            pointData.DataQuality = AFQ;

                            // No length is carried, so 0 is stored.
                            fileOperation = new IecFileOperation(fileName, sectionName, 0u);

                            applicationObjects.Add(new IecAPObject(pointData, address, fileOperation));
                        }
                        break;

                    case TypeIdentification.F_SG_NA_1: // Segment
                        {
                            // Header first: name 2, section 1, segment length 1; the segment bytes
                            // are checked separately once their count is known.
                            if (!applicationData.DataAvailable(position + 4))
                            {
                                return applicationObjects;
                            }

                            IecFileOperation fileOperation;

                            var fileName = (FileNames)applicationData.ParseUInt16Data(ref position);
                            var sectionName = applicationData.ParseUInt8Data(ref position);
                            // A one-byte count limits a segment to 0 to 255 bytes.
                            var sectionLength = applicationData.ParseUInt8Data(ref position);

                            // Example: a count of 20 read at position p needs the buffer to reach
                            // p + 20 before the bytes are copied.
                            if (!applicationData.DataAvailable(position + sectionLength))
                            {
                                return applicationObjects;
                            }

                            // ParseByteVectorData advances position past the segment so a
                            // following element starts after it.
                            var data = applicationData.ParseByteVectorData(ref position, sectionLength);

                            // The section length slot carries the segment byte count here.
                            fileOperation = new IecFileOperation(fileName, sectionName, (uint)sectionLength);

                            // The segment bytes become the value, which the builder later casts
                            // back to ByteVector.
                            pointData = new AseTypeData(data);

                            applicationObjects.Add(new IecAPObject(pointData, address, fileOperation));
                        }
                        break;

                    case TypeIdentification.F_DR_TA_1: // Directory
                        {
                            // Six directory-entry bytes plus seven time bytes.
                            if (!applicationData.DataAvailable(position + 6 + 7))
                            {
                                return applicationObjects;
                            }

                            IecFileOperation fileOperation;

                            // Same name, length and qualifier layout as the file-ready case,
                            // followed by the time.
                            var fileName = (FileNames)applicationData.ParseUInt16Data(ref position);
                            var fileLength = (uint)applicationData.ParseData(ref position, 3);
                            var fileQualifier = applicationData.ParseUInt8Data(ref position);

                            pointData = new AseTypeData();
                            pointData.DataQuality = fileQualifier;
                            // The time follows the qualifier byte.
                            pointData.Timestamp = ParseApplicationDateTime(applicationData, ref position, out uint timeQuality);
                            pointData.TimestampQuality = timeQuality;

                            fileOperation = new IecFileOperation(fileName, fileLength);

                            applicationObjects.Add(new IecAPObject(pointData, address, fileOperation));
                        }
                        break;

                    #endregion File transfer

                    #region Mapped new types

                    case MeasuredSequenceWithTime: // Sequence of values, quality and CP56Time2a after the last one
                        {
                            // Every element starts with a two-byte value.
                            if (!applicationData.DataAvailable(position + 2))
                            {
                                return applicationObjects;
                            }

                            // Raw signed 16-bit value of this element.
                            pointData = new AseTypeData((long)applicationData.ParseInt16Data(ref position));

                            // Only the last element carries the quality byte and time. Example:
                            // number 3 with sq set reads the address, three two-byte values, then
                            // one quality and seven time bytes: ObjectAddressSize + 14 bytes.
                            if (i + 1 >= number)
                            {
                                // The tail of one quality byte and seven time bytes must be
                                // complete.
                                if (!applicationData.DataAvailable(position + 1 + 7))
                                {
                                    return applicationObjects;
                                }

                                // Earlier elements get neither quality nor timestamp from the
                                // data.
                                pointData.DataQuality = applicationData.ParseUInt8Data(ref position);
                                pointData.Timestamp = ParseApplicationDateTime(applicationData, ref position, out uint timeQuality);
                                pointData.TimestampQuality = timeQuality;
                            }

                            applicationObjects.Add(new IecAPObject(pointData, address));
                        }
                        break;

                    #endregion Mapped new types

                    // typeIdent is the same for every element, so an unlisted type returns on the
                    // first pass with an empty collection.
                    default:
                        return applicationObjects;
                }
            }

            // Reached only when all announced elements were complete.
            return applicationObjects;
        }

        /// <summary>
        /// Builds the protocol application data.
        /// This is called by the <see cref="Iec101.BuildApplicationData" /> and <see cref="Iec104.BuildApplicationData" /> methods.
        /// </summary>
        /// <param name="typeIdent">Type of ASDU.</param>
        /// <param name="sq">if set to <c>true</c> indicates the sequence bit is set.</param>
        /// <param name="maxSize">Maximun size of the ASDU, including the common addres size.</param>
        /// <param name="applicationObjects">The application information objects.</param>
        /// <param name="numObjects">The number objects that where build.</param>
        /// <returns>The protocol application sub-layer data.</returns>
        public ProtocolDataCollection BuildInformationObjects(TypeIdentification typeIdent, bool sq, int maxSize,
            IecAPObjectCollection applicationObjects, out int numObjects)
        {
            // A fresh collection per call: it holds only this ASDU's objects, and the rest stay
            // behind Index for the next call.
            var applicationData = new ProtocolDataCollection();
            // Objects written into this ASDU, for the caller's object-count field; it never
            // exceeds 127.
            numObjects = 0;

            // Bytes to reserve for an address: ObjectAddressSize at first, set to 0 after the
            // first object when sq is set, because only the first address is written then.
            int objAddress = ObjectAddressSize;

            // Each case either writes a whole object or returns with Index unchanged, so an object
            // never straddles two ASDUs.
            while (Index < applicationObjects.Count)
            {
                var objectData = applicationObjects[Index];

                // Each case casts this value to the representation its encoding needs.
                var data = objectData.Data;

                var quality = data.DataQuality;

                // Only the first object's address is written in a sequence, so with sq set the
                // caller's addresses must follow on from it for a receiver that adds the element
                // index, as ParseInformationObjects does.
                var address = applicationObjects[Index].Address;

                switch (typeIdent)
                {
                    #region Monitor direction

                    case TypeIdentification.M_SP_NA_1: // Single Point
                        {
                            // Room for the address plus one status byte. Example:
                            // ObjectAddressSize 3 asks for 4 bytes, then 1 for later objects of a
                            // sequence.
                            if (!applicationData.SpaceAvailable(objAddress + 1, maxSize))
                            {
                                return applicationData;
                            }

                            // An address goes before the first object, and before every object
                            // when sq is clear.
                            if (numObjects == 0 || !sq)
                                applicationData.BuildData(address, objAddress);

                            // The state from bit 0 of the value and the quality bits from
                            // DataQuality are combined into one byte, the inverse of the parse
                            // that stored the whole byte.
                            applicationData.BuildUInt8Data((byte)new Siq((Spi)((ulong)data & 1), (SDQualities)quality));
                        }
                        break;

                    case TypeIdentification.M_SP_TA_1: // Single Point with time tag
                        {
                            // One status byte plus three time bytes.
                            if (!applicationData.SpaceAvailable(objAddress + 4, maxSize))
                            {
                                return applicationData;
                            }

                            if (numObjects == 0 || !sq)
                                applicationData.BuildData(address, objAddress);

                            // Same status byte as the untimed single point.
                            applicationData.BuildUInt8Data((byte)new Siq((Spi)((ulong)data & 1), (SDQualities)quality));

                            // BuildApplicationTime writes the three-byte time, from the point's
                            // timestamp when it is valid.
                            BuildApplicationTime(applicationData, data);
                        }
                        break;

                    case TypeIdentification.M_DP_NA_1: // Double Point
                        {
                            // Room for the address plus one status byte.
                            if (!applicationData.SpaceAvailable(objAddress + 1, maxSize))
                            {
                                return applicationData;
                            }

                            if (numObjects == 0 || !sq)
                                applicationData.BuildData(address, objAddress);

                            // The state from the low two bits of the value, quality bits from
                            // DataQuality.
                            applicationData.BuildUInt8Data((byte)new Diq((Dpi)((ulong)data & 3), (SDQualities)quality));
                        }
                        break;

                    case TypeIdentification.M_DP_TA_1: // Double Point with time tag
                        {
                            // One status byte plus three time bytes.
                            if (!applicationData.SpaceAvailable(objAddress + 4, maxSize))
                            {
                                return applicationData;
                            }

                            if (numObjects == 0 || !sq)
                                applicationData.BuildData(address, objAddress);

                            applicationData.BuildUInt8Data((byte)new Diq((Dpi)((ulong)data & 3), (SDQualities)quality));

                            // Three-byte time after the status byte.
                            BuildApplicationTime(applicationData, data);
                        }
                        break;

                    case TypeIdentification.M_ST_NA_1: // Step Position
                        {
                            // Two bytes: value with transient flag, then quality.
                            if (!applicationData.SpaceAvailable(objAddress + 2, maxSize))
                            {
                                return applicationData;
                            }

                            if (numObjects == 0 || !sq)
                                applicationData.BuildData(address, objAddress);

                            // The step comes from the low seven bits of the value and the
                            // transient flag from bit 8 of DataQuality, where the parser put it.
                            applicationData.BuildUInt8Data((byte)new Vti((sbyte)((long)data & 127), (TransientIndication)((quality >> 8) & 0x01)));

                            // The quality bits get their own byte, taken from the low part of
                            // DataQuality.
                            applicationData.BuildUInt8Data((byte)new Qds((QdsQualities)quality));
                        }
                        break;

                    case TypeIdentification.M_ST_TA_1: // Step Position with time tag
                        {
                            // Two element bytes plus three time bytes.
                            if (!applicationData.SpaceAvailable(objAddress + 5, maxSize))
                            {
                                return applicationData;
                            }

                            if (numObjects == 0 || !sq)
                                applicationData.BuildData(address, objAddress);

                            // Same step and transient packing as the untimed step position.
                            applicationData.BuildUInt8Data((byte)new Vti((sbyte)((long)data & 127), (TransientIndication)((quality >> 8) & 0x01)));

                            applicationData.BuildUInt8Data((byte)new Qds((QdsQualities)quality));

                            // Three-byte time after the two element bytes.
                            BuildApplicationTime(applicationData, data);
                        }
                        break;

                    case TypeIdentification.M_BO_NA_1: // Bit string
                        {
                            // Four bit-string bytes plus one quality byte.
                            if (!applicationData.SpaceAvailable(objAddress + 5, maxSize))
                            {
                                return applicationData;
                            }

                            if (numObjects == 0 || !sq)
                                applicationData.BuildData(address, objAddress);

                            // Only the low 32 bits of the value are written.
                            applicationData.BuildUInt32Data((uint)(ulong)data);

                            applicationData.BuildUInt8Data((byte)new Qds((QdsQualities)quality));
                        }
                        break;

                    case TypeIdentification.M_BO_TA_1: // Bit string with time tag
                        {
                            // Four bytes, quality byte and three time bytes: eight.
                            if (!applicationData.SpaceAvailable(objAddress + 8, maxSize))
                            {
                                return applicationData;
                            }

                            if (numObjects == 0 || !sq)
                                applicationData.BuildData(address, objAddress);

                            applicationData.BuildUInt32Data((uint)(ulong)data);

                            applicationData.BuildUInt8Data((byte)new Qds((QdsQualities)quality));

                            BuildApplicationTime(applicationData, data);
                        }
                        break;

                    case TypeIdentification.M_ME_NA_1: // Normalized
                        {
                            // Two value bytes plus one quality byte.
                            if (!applicationData.SpaceAvailable(objAddress + 3, maxSize))
                            {
                                return applicationData;
                            }

                            if (numObjects == 0 || !sq)
                                applicationData.BuildData(address, objAddress);

                            // Casting to short keeps the low 16 bits, so a value outside -32768 to
                            // 32767 wraps; example: 40000 becomes -25536.
                            applicationData.BuildInt16Data((short)(long)data);

                            applicationData.BuildUInt8Data((byte)new Qds((QdsQualities)quality));
                        }
                        break;

                    case TypeIdentification.M_ME_TA_1: // Normalized with time tag
                        {
                            // Two value bytes, quality byte and three time bytes: six.
                            if (!applicationData.SpaceAvailable(objAddress + 6, maxSize))
                            {
                                return applicationData;
                            }

                            if (numObjects == 0 || !sq)
                                applicationData.BuildData(address, objAddress);

                            applicationData.BuildInt16Data((short)(long)data);

                            applicationData.BuildUInt8Data((byte)new Qds((QdsQualities)quality));

                            BuildApplicationTime(applicationData, data);
                        }
                        break;

                    case TypeIdentification.M_ME_NB_1: // Scale
                        {
                            // Two value bytes plus one quality byte.
                            if (!applicationData.SpaceAvailable(objAddress + 3, maxSize))
                            {
                                return applicationData;
                            }

                            if (numObjects == 0 || !sq)
                                applicationData.BuildData(address, objAddress);

                            // Low 16 bits of the value, signed.
                            applicationData.BuildInt16Data((short)(long)data);

                            applicationData.BuildUInt8Data((byte)new Qds((QdsQualities)quality));
                        }
                        break;

                    case TypeIdentification.M_ME_TB_1: // Scale with time tag
                        {
                            // Two value bytes, quality byte and three time bytes.
                            if (!applicationData.SpaceAvailable(objAddress + 6, maxSize))
                            {
                                return applicationData;
                            }

                            if (numObjects == 0 || !sq)
                                applicationData.BuildData(address, objAddress);

                            applicationData.BuildInt16Data((short)(long)data);

                            applicationData.BuildUInt8Data((byte)new Qds((QdsQualities)quality));

                            BuildApplicationTime(applicationData, data);
                        }
                        break;

                    case TypeIdentification.M_ME_NC_1: // Float
                        {
                            // Four float bytes plus one quality byte.
                            if (!applicationData.SpaceAvailable(objAddress + 5, maxSize))
                            {
                                return applicationData;
                            }

                            if (numObjects == 0 || !sq)
                                applicationData.BuildData(address, objAddress);

                            // Narrowing the double to float rounds to the nearest float; a value
                            // parsed from a float comes back unchanged.
                            applicationData.BuildFloatingPoint32Data((float)(double)data);

                            applicationData.BuildUInt8Data((byte)new Qds((QdsQualities)quality));
                        }
                        break;

                    case TypeIdentification.M_ME_TC_1: // Float with time tag
                        {
                            // Four float bytes, quality byte and three time bytes: eight.
                            if (!applicationData.SpaceAvailable(objAddress + 8, maxSize))
                            {
                                return applicationData;
                            }

                            if (numObjects == 0 || !sq)
                                applicationData.BuildData(address, objAddress);

                            applicationData.BuildFloatingPoint32Data((float)(double)data);

                            applicationData.BuildUInt8Data((byte)new Qds((QdsQualities)quality));

                            BuildApplicationTime(applicationData, data);
                        }
                        break;

                    case TypeIdentification.M_IT_NA_1: // Integrated totals
                        {
                            // Four counter bytes plus one quality byte.
                            if (!applicationData.SpaceAvailable(objAddress + 5, maxSize))
                            {
                                return applicationData;
                            }

                            if (numObjects == 0 || !sq)
                                applicationData.BuildData(address, objAddress);

                            // Low 32 bits of the value as a signed counter.
                            applicationData.BuildInt32Data((int)(long)data);

                            // The counter quality byte comes from the low byte of DataQuality
                            // through Bcr.
                            applicationData.BuildUInt8Data((byte)new Bcr((byte)quality));
                        }
                        break;

                    case TypeIdentification.M_IT_TA_1: // Integrated totals with time tag
                        {
                            // Four counter bytes, quality byte and three time bytes.
                            if (!applicationData.SpaceAvailable(objAddress + 8, maxSize))
                            {
                                return applicationData;
                            }

                            if (numObjects == 0 || !sq)
                                applicationData.BuildData(address, objAddress);

                            applicationData.BuildInt32Data((int)(long)data);

                            applicationData.BuildUInt8Data((byte)new Bcr((byte)quality));

                            BuildApplicationTime(applicationData, data);
                        }
                        break;

                    case TypeIdentification.M_EP_TA_1: // Protection event
                        {
                            // Event byte 1, elapsed time 2 and time 3: six bytes after the
                            // address.
                            if (!applicationData.SpaceAvailable(objAddress + 6, maxSize))
                            {
                                return applicationData;
                            }

                            if (numObjects == 0 || !sq)
                                applicationData.BuildData(address, objAddress);

                            // The event state comes from the low two bits of the value.
                            applicationData.BuildUInt8Data((byte)new Sep((ES)((ulong)data & 3), (Qdp)(quality & 0xff))); // This is using the quality bits for one qualifier only!!

                            // The elapsed time is HIWord of the low 32 bits of DataQuality, the
                            // counterpart of the second argument the parser passes to MakeValue.
                            applicationData.BuildUInt16Data(AseBitArray.HIWord(AseBitArray.LOValue(quality))); // This is using the quality bits for one qualifier only!!

                            // Three-byte time after the elapsed time.
                            BuildApplicationTime(applicationData, data);
                        }
                        break;

                    case TypeIdentification.M_EP_TB_1: // Packed start events of protection equipment
                        {
                            // Two 16-bit fields plus three time bytes.
                            if (!applicationData.SpaceAvailable(objAddress + 7, maxSize))
                            {
                                return applicationData;
                            }

                            if (numObjects == 0 || !sq)
                                applicationData.BuildData(address, objAddress);

                            // First field from the low word and second from the high word of
                            // LOValue(quality), in the order the parser read them.
                            applicationData.BuildUInt16Data(AseBitArray.LOWord(AseBitArray.LOValue(quality)));

                            applicationData.BuildUInt16Data(AseBitArray.HIWord(AseBitArray.LOValue(quality)));

                            BuildApplicationTime(applicationData, data);
                        }
                        break;

                    case TypeIdentification.M_EP_TC_1: // Packed output circuit info of protection equipment
                        {
                            // Two 16-bit fields plus three time bytes.
                            if (!applicationData.SpaceAvailable(objAddress + 7, maxSize))
                            {
                                return applicationData;
                            }

                            if (numObjects == 0 || !sq)
                                applicationData.BuildData(address, objAddress);

                            // Same low-then-high word order as the start events.
                            applicationData.BuildUInt16Data(AseBitArray.LOWord(AseBitArray.LOValue(quality)));

                            applicationData.BuildUInt16Data(AseBitArray.HIWord(AseBitArray.LOValue(quality)));

                            BuildApplicationTime(applicationData, data);
                        }
                        break;

                    case TypeIdentification.M_PS_NA_1: // Packed single-point with change detection
                        {
                            // Two status bytes, two change bytes and one quality byte.
                            if (!applicationData.SpaceAvailable(objAddress + 5, maxSize))
                            {
                                return applicationData;
                            }

                            if (numObjects == 0 || !sq)
                                applicationData.BuildData(address, objAddress);

                            // The value must hold McdData; its status and change words are written
                            // as 16 bits each.
                            var value = (McdData)data;

                            applicationData.BuildUInt16Data((ushort)value.Status.Data.Data);

                            applicationData.BuildUInt16Data((ushort)value.Change.Data.Data);

                            applicationData.BuildUInt8Data((byte)new Qds((QdsQualities)quality));
                        }
                        break;

                    case TypeIdentification.M_ME_ND_1: // Normalized no quality
                        {
                            // Value only: DataQuality is not written for this type.
                            if (!applicationData.SpaceAvailable(objAddress + 2, maxSize))
                            {
                                return applicationData;
                            }

                            if (numObjects == 0 || !sq)
                                applicationData.BuildData(address, objAddress);

                            applicationData.BuildInt16Data((short)(long)data);
                        }
                        break;

                    case TypeIdentification.M_SP_TB_1: // Single with CP56Time2a
                        {
                            // One status byte plus seven time bytes.
                            if (!applicationData.SpaceAvailable(objAddress + 8, maxSize))
                            {
                                return applicationData;
                            }

                            if (numObjects == 0 || !sq)
                                applicationData.BuildData(address, objAddress);

                            applicationData.BuildUInt8Data((byte)new Siq((Spi)((ulong)data & 1), (SDQualities)quality));

                            // BuildApplicationDateTime writes the seven-byte form, adding the
                            // daylight-saving flag when local time is used.
                            BuildApplicationDateTime(applicationData, data);
                        }
                        break;

                    case TypeIdentification.M_DP_TB_1: // Double with CP56Time2a
                        {
                            // One status byte plus seven time bytes.
                            if (!applicationData.SpaceAvailable(objAddress + 8, maxSize))
                            {
                                return applicationData;
                            }

                            if (numObjects == 0 || !sq)
                                applicationData.BuildData(address, objAddress);

                            // Same state and quality byte as the untimed double point.
                            applicationData.BuildUInt8Data((byte)new Diq((Dpi)((ulong)data & 3), (SDQualities)quality));

                            BuildApplicationDateTime(applicationData, data);
                        }
                        break;

                    case TypeIdentification.M_ST_TB_1: // Step position with CP56Time2a
                        {
                            // Two element bytes plus seven time bytes.
                            if (!applicationData.SpaceAvailable(objAddress + 9, maxSize))
                            {
                                return applicationData;
                            }

                            if (numObjects == 0 || !sq)
                                applicationData.BuildData(address, objAddress);

                            // Step from the low seven bits, transient flag from bit 8 of
                            // DataQuality.
                            applicationData.BuildUInt8Data((byte)new Vti((sbyte)((long)data & 127), (TransientIndication)((quality >> 8) & 0x01)));

                            applicationData.BuildUInt8Data((byte)new Qds((QdsQualities)quality));

                            BuildApplicationDateTime(applicationData, data);
                        }
                        break;

                    case TypeIdentification.M_BO_TB_1: // Bit string with CP56Time2a
                        {
                            // Four bytes, quality byte and seven time bytes: twelve.
                            if (!applicationData.SpaceAvailable(objAddress + 12, maxSize))
                            {
                                return applicationData;
                            }

                            if (numObjects == 0 || !sq)
                                applicationData.BuildData(address, objAddress);

                            applicationData.BuildUInt32Data((uint)(ulong)data);

                            applicationData.BuildUInt8Data((byte)new Qds((QdsQualities)quality));

                            BuildApplicationDateTime(applicationData, data);
                        }
                        break;

                    case TypeIdentification.M_ME_TD_1: // Normalized with CP56Time2a
                        {
                            // Two value bytes, quality byte and seven time bytes: ten.
                            if (!applicationData.SpaceAvailable(objAddress + 10, maxSize))
                            {
                                return applicationData;
                            }

                            if (numObjects == 0 || !sq)
                                applicationData.BuildData(address, objAddress);

                            // Low 16 bits of the value, signed.
                            applicationData.BuildInt16Data((short)(long)data);

                            applicationData.BuildUInt8Data((byte)new Qds((QdsQualities)quality));

                            BuildApplicationDateTime(applicationData, data);
                        }
                        break;

                    case TypeIdentification.M_ME_TE_1: // Scaled with CP56Time2a
                        {
                            // Two value bytes, quality byte and seven time bytes.
                            if (!applicationData.SpaceAvailable(objAddress + 10, maxSize))
                            {
                                return applicationData;
                            }

                            if (numObjects == 0 || !sq)
                                applicationData.BuildData(address, objAddress);

                            applicationData.BuildInt16Data((short)(long)data);

                            applicationData.BuildUInt8Data((byte)new Qds((QdsQualities)quality));

                            BuildApplicationDateTime(applicationData, data);
                        }
                        break;

                    case TypeIdentification.M_ME_TF_1: // Float with CP56Time2a
                        {
                            // Four float bytes, quality byte and seven time bytes.
                            if (!applicationData.SpaceAvailable(objAddress + 12, maxSize))
                            {
                                return applicationData;
                            }

                            if (numObjects == 0 || !sq)
                                applicationData.BuildData(address, objAddress);

                            applicationData.BuildFloatingPoint32Data((float)(double)data);

                            applicationData.BuildUInt8Data((byte)new Qds((QdsQualities)quality));

                            BuildApplicationDateTime(applicationData, data);
                        }
                        break;

                    case TypeIdentification.M_IT_TB_1: // Integrated totals with CP56Time2a
                        {
                            // Four counter bytes, quality byte and seven time bytes.
                            if (!applicationData.SpaceAvailable(objAddress + 12, maxSize))
                            {
                                return applicationData;
                            }

                            if (numObjects == 0 || !sq)
                                applicationData.BuildData(address, objAddress);

                            // Low 32 bits of the value as a signed counter, followed by the Bcr
                            // quality byte.
                            applicationData.BuildInt32Data((int)(long)data);

                            applicationData.BuildUInt8Data((byte)new Bcr((byte)quality));

                            BuildApplicationDateTime(applicationData, data);
                        }
                        break;

                    case TypeIdentification.M_EP_TD_1: // Protection event with CP56Time2a
                        {
                            // Event byte, two-byte elapsed time and seven time bytes: ten.
                            if (!applicationData.SpaceAvailable(objAddress + 10, maxSize))
                            {
                                return applicationData;
                            }

                            if (numObjects == 0 || !sq)
                                applicationData.BuildData(address, objAddress);

                            // Event state from the low two bits of the value, as in the short-time
                            // variant.
                            applicationData.BuildUInt8Data((byte)new Sep((ES)((ulong)data & 3), (Qdp)(quality & 0xff))); // This is using the quality bits for one qualifier only!!

                            applicationData.BuildUInt16Data(AseBitArray.HIWord(AseBitArray.LOValue(quality))); // This is using the quality bits for one qualifier only!!

                            BuildApplicationDateTime(applicationData, data);
                        }
                        break;

                    case TypeIdentification.M_EP_TE_1: // Packed start events of protection equipment with CP56Time2a
                        {
                            // Two 16-bit fields plus seven time bytes.
                            if (!applicationData.SpaceAvailable(objAddress + 11, maxSize))
                            {
                                return applicationData;
                            }

                            if (numObjects == 0 || !sq)
                                applicationData.BuildData(address, objAddress);

                            // Low word first, then high word, matching the parser's read order.
                            applicationData.BuildUInt16Data(AseBitArray.LOWord(AseBitArray.LOValue(quality)));

                            applicationData.BuildUInt16Data(AseBitArray.HIWord(AseBitArray.LOValue(quality)));

                            BuildApplicationDateTime(applicationData, data);
                        }
                        break;

                    case TypeIdentification.M_EP_TF_1: // Packed output circuit info of protection equipment with CP56Time2a
                        {
                            // Two 16-bit fields plus seven time bytes.
                            if (!applicationData.SpaceAvailable(objAddress + 11, maxSize))
                            {
                                return applicationData;
                            }

                            if (numObjects == 0 || !sq)
                                applicationData.BuildData(address, objAddress);

                            // Same word order as the start events.
                            applicationData.BuildUInt16Data(AseBitArray.LOWord(AseBitArray.LOValue(quality)));

                            applicationData.BuildUInt16Data(AseBitArray.HIWord(AseBitArray.LOValue(quality)));

                            BuildApplicationDateTime(applicationData, data);
                        }
                        break;

                    #endregion Monitor direction

                    #region Control direction

                    case TypeIdentification.C_SC_NA_1: // Single command
                        {
                            // One command byte after the address.
                            if (!applicationData.SpaceAvailable(objAddress + 1, maxSize))
                            {
                                return applicationData;
                            }

                            if (numObjects == 0 || !sq)
                                applicationData.BuildData(address, objAddress);

                            // The state comes from bit 0 of the value, and the other command
                            // fields from the Qoc that Sco reads out of the stored quality byte,
                            // so a parsed command builds back with the same qualifier.
                            Sco cmd = new Sco((Scs)((long)data & 1), new Sco((byte)quality).Qoc);

                            applicationData.BuildUInt8Data((byte)cmd);
                        }
                        break;

                    case TypeIdentification.C_DC_NA_1: // Double command
                        {
                            // One command byte after the address.
                            if (!applicationData.SpaceAvailable(objAddress + 1, maxSize))
                            {
                                return applicationData;
                            }

                            if (numObjects == 0 || !sq)
                                applicationData.BuildData(address, objAddress);

                            // State from the low two bits of the value; Qoc taken from the stored
                            // byte through Dco.
                            Dco cmd = new Dco((Dcs)((long)data & 3), new Dco((byte)quality).Qoc);

                            applicationData.BuildUInt8Data((byte)cmd);
                        }
                        break;

                    case TypeIdentification.C_RC_NA_1: // Regulating step command
                        {
                            // One command byte after the address.
                            if (!applicationData.SpaceAvailable(objAddress + 1, maxSize))
                            {
                                return applicationData;
                            }

                            if (numObjects == 0 || !sq)
                                applicationData.BuildData(address, objAddress);

                            // State from the low two bits of the value; Qoc taken from the stored
                            // byte through Rco.
                            Rco cmd = new Rco((Rcs)((long)data & 3), new Rco((byte)quality).Qoc);

                            applicationData.BuildUInt8Data((byte)cmd);
                        }
                        break;

                    case TypeIdentification.C_SE_NA_1: // Set-point command, normalized value
                        {
                            // Two value bytes plus one qualifier byte.
                            if (!applicationData.SpaceAvailable(objAddress + 3, maxSize))
                            {
                                return applicationData;
                            }

                            if (numObjects == 0 || !sq)
                                applicationData.BuildData(address, objAddress);

                            // Low 16 bits of the value, signed.
                            applicationData.BuildInt16Data((short)(long)data);

                            applicationData.BuildUInt8Data((byte)new Qos((byte)quality)); // This is a Qos qualifier
                        }
                        break;

                    case TypeIdentification.C_SE_NB_1: // Set-point command, scaled value
                        {
                            // Two value bytes plus one qualifier byte.
                            if (!applicationData.SpaceAvailable(objAddress + 3, maxSize))
                            {
                                return applicationData;
                            }

                            if (numObjects == 0 || !sq)
                                applicationData.BuildData(address, objAddress);

                            applicationData.BuildInt16Data((short)(long)data);

                            // The qualifier byte passes through Qos from the low byte of
                            // DataQuality.
                            applicationData.BuildUInt8Data((byte)new Qos((byte)quality));
                        }
                        break;

                    case TypeIdentification.C_SE_NC_1: // Set-point command, short floating point number
                        {
                            // Four float bytes plus one qualifier byte.
                            if (!applicationData.SpaceAvailable(objAddress + 5, maxSize))
                            {
                                return applicationData;
                            }

                            if (numObjects == 0 || !sq)
                                applicationData.BuildData(address, objAddress);

                            // Narrowed to float for the four-byte field.
                            applicationData.BuildFloatingPoint32Data((float)(double)data);

                            applicationData.BuildUInt8Data((byte)new Qos((byte)quality));
                        }
                        break;

                    case TypeIdentification.C_BO_NA_1: // Bit string 32 bit
                        {
                            // Four bytes only: no qualifier is written.
                            if (!applicationData.SpaceAvailable(objAddress + 4, maxSize))
                            {
                                return applicationData;
                            }

                            if (numObjects == 0 || !sq)
                                applicationData.BuildData(address, objAddress);

                            applicationData.BuildUInt32Data((uint)(ulong)data);
                        }
                        break;

                    case TypeIdentification.C_SC_TA_1: // Single command with CP56Time2a
                        {
                            // Command byte plus seven time bytes.
                            if (!applicationData.SpaceAvailable(objAddress + 8, maxSize))
                            {
                                return applicationData;
                            }

                            if (numObjects == 0 || !sq)
                                applicationData.BuildData(address, objAddress);

                            // The command byte is built from the value and the Qoc held in
                            // DataQuality, as in the untimed command.
                            Sco cmd = new Sco((Scs)((long)data & 3), new Sco((byte)quality).Qoc);

                            applicationData.BuildUInt8Data((byte)cmd);

                            // Seven-byte time after the command byte.
                            BuildApplicationDateTime(applicationData, data);
                        }
                        break;

                    case TypeIdentification.C_DC_TA_1: // Double command with CP56Time2a
                        {
                            // Command byte plus seven time bytes.
                            if (!applicationData.SpaceAvailable(objAddress + 8, maxSize))
                            {
                                return applicationData;
                            }

                            if (numObjects == 0 || !sq)
                                applicationData.BuildData(address, objAddress);

                            // Same Dco build as the untimed double command.
                            Dco cmd = new Dco((Dcs)((long)data & 3), new Dco((byte)quality).Qoc);

                            applicationData.BuildUInt8Data((byte)cmd);

                            BuildApplicationDateTime(applicationData, data);
                        }
                        break;

                    case TypeIdentification.C_RC_TA_1: // Regulating step command with CP56Time2a
                        {
                            // Command byte plus seven time bytes.
                            if (!applicationData.SpaceAvailable(objAddress + 8, maxSize))
                            {
                                return applicationData;
                            }

                            if (numObjects == 0 || !sq)
                                applicationData.BuildData(address, objAddress);

                            // Same Rco build as the untimed regulating command.
                            Rco cmd = new Rco((Rcs)((long)data & 3), new Rco((byte)quality).Qoc);

                            applicationData.BuildUInt8Data((byte)cmd);

                            BuildApplicationDateTime(applicationData, data);
                        }
                        break;

                    case TypeIdentification.C_SE_TA_1: // Set-point command, normalized value with CP56Time2a
                        {
                            // Two value bytes, qualifier byte and seven time bytes.
                            if (!applicationData.SpaceAvailable(objAddress + 10, maxSize))
                            {
                                return applicationData;
                            }

                            if (numObjects == 0 || !sq)
                                applicationData.BuildData(address, objAddress);

                            // Low 16 bits of the value, signed.
                            applicationData.BuildInt16Data((short)(long)data);

                            applicationData.BuildUInt8Data((byte)quality); // This is a Qos qualifier

                            BuildApplicationDateTime(applicationData, data);
                        }
                        break;

                    case TypeIdentification.C_SE_TB_1: // Set-point command, scaled value with CP56Time2a
                        {
                            // Two value bytes, qualifier byte and seven time bytes.
                            if (!applicationData.SpaceAvailable(objAddress + 10, maxSize))
                            {
                                return applicationData;
                            }

                            if (numObjects == 0 || !sq)
                                applicationData.BuildData(address, objAddress);

                            applicationData.BuildInt16Data((short)(long)data);

                            applicationData.BuildUInt8Data((byte)new Qos((byte)quality)); // This is a Qos qualifier

                            BuildApplicationDateTime(applicationData, data);
                        }
                        break;

                    case TypeIdentification.C_SE_TC_1: // Set-point command, short floating point number with CP56Time2a
                        {
                            // Four float bytes, qualifier byte and seven time bytes.
                            if (!applicationData.SpaceAvailable(objAddress + 12, maxSize))
                            {
                                return applicationData;
                            }

                            if (numObjects == 0 || !sq)
                                applicationData.BuildData(address, objAddress);

                            applicationData.BuildFloatingPoint32Data((float)(double)data);

                            applicationData.BuildUInt8Data((byte)new Qos((byte)quality)); // This is a Qos qualifier

                            BuildApplicationDateTime(applicationData, data);
                        }
                        break;

                    case TypeIdentification.C_BO_TA_1: // Bit string 32 bit with CP56Time2a
                        {
                            // Four bytes plus seven time bytes, with no qualifier between them.
                            if (!applicationData.SpaceAvailable(objAddress + 11, maxSize))
                            {
                                return applicationData;
                            }

                            if (numObjects == 0 || !sq)
                                applicationData.BuildData(address, objAddress);

                            // Low 32 bits of the value, then the time.
                            applicationData.BuildUInt32Data((uint)(ulong)data);

                            BuildApplicationDateTime(applicationData, data);
                        }
                        break;

                    #endregion Control direction

                    #region System information

                    case TypeIdentification.M_EI_NA_1: // End of initialization
                        {
                            // One byte after the address.
                            if (!applicationData.SpaceAvailable(objAddress + 1, maxSize))
                            {
                                return applicationData;
                            }

                            if (numObjects == 0 || !sq)
                                applicationData.BuildData(address, objAddress);

                            // The byte stored by the parser is written back unchanged.
                            applicationData.BuildUInt8Data((byte)quality); // coi
                        }
                        break;

                    case TypeIdentification.C_IC_NA_1: // Interrogation command
                        {
                            // One qualifier byte.
                            if (!applicationData.SpaceAvailable(objAddress + 1, maxSize))
                            {
                                return applicationData;
                            }

                            if (numObjects == 0 || !sq)
                                applicationData.BuildData(address, objAddress);

                            // The qualifier is the low byte of DataQuality.
                            applicationData.BuildUInt8Data((byte)quality);
                        }
                        break;

                    case TypeIdentification.C_CI_NA_1: // Counter interrogation command
                        {
                            // One qualifier byte.
                            if (!applicationData.SpaceAvailable(objAddress + 1, maxSize))
                            {
                                return applicationData;
                            }

                            if (numObjects == 0 || !sq)
                                applicationData.BuildData(address, objAddress);

                            // The qualifier is the low byte of DataQuality.
                            applicationData.BuildUInt8Data((byte)quality);
                        }
                        break;

                    case TypeIdentification.C_RD_NA_1: // Read command
                        {
                            // Only the address needs room; for later objects of a sequence this
                            // asks for 0 bytes.
                            if (!applicationData.SpaceAvailable(objAddress, maxSize))
                            {
                                return applicationData;
                            }

                            // A read command consists of nothing but its address.
                            if (numObjects == 0 || !sq)
                                applicationData.BuildData(address, objAddress);
                        }
                        break;

                    case TypeIdentification.C_CS_NA_1: // Clock synchronization command
                        {
                            // Seven time bytes after the address.
                            if (!applicationData.SpaceAvailable(objAddress + 7, maxSize))
                            {
                                return applicationData;
                            }

                            if (numObjects == 0 || !sq)
                                applicationData.BuildData(address, objAddress);

                            // The time is the whole payload of this type.
                            BuildApplicationDateTime(applicationData, data);
                        }
                        break;

                    case TypeIdentification.C_TS_NA_1: // Test command
                        {
                            // Two pattern bytes after the address.
                            if (!applicationData.SpaceAvailable(objAddress + 2, maxSize))
                            {
                                return applicationData;
                            }

                            if (numObjects == 0 || !sq)
                                applicationData.BuildData(address, objAddress);

                            // The pattern is the low 16 bits of DataQuality, where the parser
                            // stored it.
                            applicationData.BuildUInt16Data((ushort)quality);
                        }
                        break;

                    case TypeIdentification.C_RP_NA_1: // Reset process command
                        {
                            // One qualifier byte.
                            if (!applicationData.SpaceAvailable(objAddress + 1, maxSize))
                            {
                                return applicationData;
                            }

                            if (numObjects == 0 || !sq)
                                applicationData.BuildData(address, objAddress);

                            applicationData.BuildUInt8Data((byte)quality); // qrp
                        }
                        break;

                    case TypeIdentification.C_CD_NA_1: // Delay acquisition command
                        {
                            // Two delay bytes after the address.
                            if (!applicationData.SpaceAvailable(objAddress + 2, maxSize))
                            {
                                return applicationData;
                            }

                            if (numObjects == 0 || !sq)
                                applicationData.BuildData(address, objAddress);

                            // The delay is the low 16 bits of DataQuality, mirroring the parser's
                            // unsigned read.
                            applicationData.BuildUInt16Data((ushort)quality);
                        }
                        break;

                    case TypeIdentification.C_TS_TA_1: // Test command with CP56Time2a
                        {
                            if (!applicationData.SpaceAvailable(objAddress + 10, maxSize))
                            {
                                return applicationData;
                            }

                            if (numObjects == 0 || !sq)
                                applicationData.BuildData(address, objAddress);

                            // Pattern from the low 16 bits of DataQuality, followed by the
                            // seven-byte time.
                            applicationData.BuildUInt16Data((ushort)quality);

                            BuildApplicationDateTime(applicationData, data);
                        }
                        break;

                    case TypeIdentification.P_ME_NA_1: // Parameter of measured value, normalized value
                        {
                            // Two value bytes plus one qualifier byte.
                            if (!applicationData.SpaceAvailable(objAddress + 3, maxSize))
                            {
                                return applicationData;
                            }

                            if (numObjects == 0 || !sq)
                                applicationData.BuildData(address, objAddress);

                            applicationData.BuildInt16Data((short)(long)data);

                            // The qualifier is written raw from the low byte of DataQuality.
                            applicationData.BuildUInt8Data((byte)quality);
                        }
                        break;

                    case TypeIdentification.P_ME_NB_1: // Parameter of measured value, scaled value
                        {
                            // Two value bytes plus one qualifier byte.
                            if (!applicationData.SpaceAvailable(objAddress + 3, maxSize))
                            {
                                return applicationData;
                            }

                            if (numObjects == 0 || !sq)
                                applicationData.BuildData(address, objAddress);

                            applicationData.BuildInt16Data((short)(long)data);

                            applicationData.BuildUInt8Data((byte)quality);
                        }
                        break;

                    case TypeIdentification.P_ME_NC_1: // Parameter of measured value, short floating point number
                        {
                            // Four float bytes plus one qualifier byte.
                            if (!applicationData.SpaceAvailable(objAddress + 5, maxSize))
                            {
                                return applicationData;
                            }

                            if (numObjects == 0 || !sq)
                                applicationData.BuildData(address, objAddress);

                            // Narrowed to float for the four-byte field, then the raw qualifier
                            // byte.
                            applicationData.BuildFloatingPoint32Data((float)(double)data);

                            applicationData.BuildUInt8Data((byte)quality);
                        }
                        break;

                    case TypeIdentification.P_AC_NA_1: // Parameter activation
                        {
                            // One qualifier byte.
                            if (!applicationData.SpaceAvailable(objAddress + 1, maxSize))
                            {
                                return applicationData;
                            }

                            if (numObjects == 0 || !sq)
                                applicationData.BuildData(address, objAddress);

                            applicationData.BuildUInt8Data((byte)quality); // QPA
                        }
                        break;

                    #endregion System information

                    #region File transfer

                    case TypeIdentification.F_FR_NA_1: // File ready
                        {
                            // Name 2, length 3 and qualifier 1: six bytes after the address.
                            if (!applicationData.SpaceAvailable(objAddress + 6, maxSize))
                            {
                                return applicationData;
                            }

                            if (numObjects == 0 || !sq)
                                applicationData.BuildData(address, objAddress);

                            // Name and length come from the object's FileOperation, which file
                            // types need to have set.
                            applicationData.BuildUInt16Data((ushort)objectData.FileOperation.FileName);

                            // The length is written in three bytes, so only its low 24 bits are
                            // sent.
                            applicationData.BuildData((ulong)objectData.FileOperation.Length, 3);

                            applicationData.BuildUInt8Data((byte)quality);
                        }
                        break;

                    case TypeIdentification.F_SR_NA_1: // Section ready
                        {
                            // Name 2, section 1, length 3 and qualifier 1: seven bytes.
                            if (!applicationData.SpaceAvailable(objAddress + 7, maxSize))
                            {
                                return applicationData;
                            }

                            if (numObjects == 0 || !sq)
                                applicationData.BuildData(address, objAddress);

                            applicationData.BuildUInt16Data((ushort)objectData.FileOperation.FileName);

                            // The section name is a single byte from FileOperation.
                            applicationData.BuildUInt8Data(objectData.FileOperation.SectionName);

                            applicationData.BuildData((ulong)objectData.FileOperation.Length, 3);

                            applicationData.BuildUInt8Data((byte)quality);
                        }
                        break;

                    case TypeIdentification.F_SC_NA_1: // Call directory, select file, call file, call section
                        {
                            // Name 2, section 1 and qualifier 1.
                            if (!applicationData.SpaceAvailable(objAddress + 4, maxSize))
                            {
                                return applicationData;
                            }

                            if (numObjects == 0 || !sq)
                                applicationData.BuildData(address, objAddress);

                            applicationData.BuildUInt16Data((ushort)objectData.FileOperation.FileName);

                            applicationData.BuildUInt8Data(objectData.FileOperation.SectionName);

                            applicationData.BuildUInt8Data((byte)quality);
                        }
                        break;

                    case TypeIdentification.F_LS_NA_1: // Last section, last segment
                        {
                            // Name 2, section 1 and a two-byte tail.
                            if (!applicationData.SpaceAvailable(objAddress + 5, maxSize))
                            {
                                return applicationData;
                            }

                            if (numObjects == 0 || !sq)
                                applicationData.BuildData(address, objAddress);

                            applicationData.BuildUInt16Data((ushort)objectData.FileOperation.FileName);

                            applicationData.BuildUInt8Data(objectData.FileOperation.SectionName);

                            // The two-byte tail comes from the low 16 bits of DataQuality,
                            // mirroring the parser's single 16-bit read.
                            applicationData.BuildUInt16Data((ushort)quality);
                        }
                        break;

                    case TypeIdentification.F_AF_NA_1: // Ack file, ack section
                        {
                            // Name 2, section 1 and qualifier 1.
                            if (!applicationData.SpaceAvailable(objAddress + 4, maxSize))
                            {
                                return applicationData;
                            }

                            if (numObjects == 0 || !sq)
                                applicationData.BuildData(address, objAddress);

                            applicationData.BuildUInt16Data((ushort)objectData.FileOperation.FileName);

                            applicationData.BuildUInt8Data(objectData.FileOperation.SectionName);

                            applicationData.BuildUInt8Data((byte)quality);
                        }
                        break;

                    case TypeIdentification.F_SG_NA_1: // Segment
                        {
                            // The value must be a ByteVector; its length decides how much room
                            // this object needs.
                            var value = (ByteVector)data;

                            int size = value.Items.Count;

                            // Four header bytes plus the segment bytes; example: a 3-byte address
                            // and 100 data bytes ask for 107.
                            if (!applicationData.SpaceAvailable(objAddress + 4 + size, maxSize))
                            {
                                return applicationData;
                            }

                            if (numObjects == 0 || !sq)
                                applicationData.BuildData(address, objAddress);

                            applicationData.BuildUInt16Data((ushort)objectData.FileOperation.FileName);

                            applicationData.BuildUInt8Data(objectData.FileOperation.SectionName);

                            // The count is written as one byte, matching the parser's one-byte
                            // segment length.
                            applicationData.BuildUInt8Data((byte)value.Items.Count);

                            applicationData.BuildByteVectorData(value);
                        }
                        break;

                    case TypeIdentification.F_DR_TA_1: // Directory
                        {
                            // Six directory-entry bytes plus seven time bytes.
                            if (!applicationData.SpaceAvailable(objAddress + 6 + 7, maxSize))
                            {
                                return applicationData;
                            }

                            if (numObjects == 0 || !sq)
                                applicationData.BuildData(address, objAddress);

                            applicationData.BuildUInt16Data((ushort)objectData.FileOperation.FileName);

                            // Three-byte length, then qualifier and time.
                            applicationData.BuildData((ulong)objectData.FileOperation.Length, 3);

                            applicationData.BuildUInt8Data((byte)quality);

                            BuildApplicationDateTime(applicationData, data);
                        }
                        break;

                    #endregion File transfer

                    #region New types

                    case MeasuredSequenceWithTime: // Sequence of values, quality and CP56Time2a after the last one
                        {
                            // Reserves two value bytes plus one quality byte and seven time bytes,
                            // so whichever element ends up last still has room for the tail.
                            if (!applicationData.SpaceAvailable(objAddress + 10, maxSize))
                            {
                                return applicationData;
                            }

                            if (numObjects == 0 || !sq)
                                applicationData.BuildData(address, objAddress);

                            // Low 16 bits of the value, signed.
                            applicationData.BuildInt16Data((short)(long)data);

                            // Quality and time follow the value of this ASDU's last object: the
                            // collection's last, the 127th, or one after which the next element
                            // would not fit.
                            if (Index + 1 >= applicationObjects.Count || numObjects + 1 >= 127
                                || !applicationData.SpaceAvailable((sq ? 0 : ObjectAddressSize) + 10, maxSize))
                            {
                                // The space test above uses sq ? 0 : ObjectAddressSize, the same
                                // address term the next object's entry check will use after
                                // objAddress is updated, so the element that gets the tail is
                                // exactly one whose successor would be refused.
                                applicationData.BuildUInt8Data((byte)quality);

                                BuildApplicationDateTime(applicationData, data);
                            }
                        }
                        break;

                    #endregion New types
                }

                // objAddress stays 0 for the rest of this call; the next call starts again from
                // ObjectAddressSize, so each ASDU begins with an address.
                if (sq)
                    objAddress = 0;

                // 127 is the largest count a seven-bit object-number field holds; Index is
                // advanced before leaving so the next call starts with the following object.
                if (++numObjects >= 127)
                {
                    Index += 1;
                    break;
                }

                // Advancing only after a successful write is what lets an object that did not fit
                // be retried in the next ASDU.
                Index += 1;
            }

            // Reached when the collection is exhausted or 127 objects were written.
            return applicationData;
        }

        /// <summary>
        /// Writes a seven-byte time for a point: its timestamp when IsTimestampValid is true,
        /// otherwise the DateTime of a VelroNex built from BuildUtcDateTime; the invalid and
        /// substituted flags are copied only when TimestampQualityValid is also true.
        /// </summary>
        private void BuildApplicationDateTime(ProtocolDataCollection applicationData, AseTypeData pointData)
        {
            // Fallback used when the point carries no valid timestamp.
            var dateTime = new VelroNex(BuildUtcDateTime).DateTime;

            bool invalid = false;
            bool substituted = false;
            bool isDST = false;

            if (pointData.IsTimestampValid())
            {
                dateTime = pointData.Timestamp.DateTime;

                if (pointData.TimestampQualityValid)
                {
                    // The parser stores exactly these two bits, so a parsed timestamp builds back
                    // with the same flags.
                    var qualities = (TimeQualifiers)pointData.TimestampQuality;

                    invalid = ((qualities & TimeQualifiers.Invalid) != 0);

                    substituted = ((qualities & TimeQualifiers.Substituted) != 0);
                }
            }

            // The daylight-saving flag is computed only for local times; in UTC mode it stays
            // false.
            if (!BuildUtcDateTime)
            {
                // System.TimeZone.CurrentTimeZone uses the local zone of the machine this runs on,
                // so the same DateTime can give a different flag elsewhere.
                isDST = System.TimeZone.CurrentTimeZone.IsDaylightSavingTime(dateTime);
            }

            // The four-argument BuildDateTimeData is the seven-byte form, as the seven bytes
            // reserved by its callers assume.
            applicationData.BuildDateTimeData(dateTime, invalid, substituted, isDST);
        }

        /// <summary>
        /// Three-byte counterpart for the short time-tag types; same fallback and flag rules, with
        /// no daylight-saving flag.
        /// </summary>
        private void BuildApplicationTime(ProtocolDataCollection applicationData, AseTypeData pointData)
        {
            // Fallback used when the point carries no valid timestamp.
            var dateTime = new VelroNex(BuildUtcDateTime).DateTime;

            bool invalid = false;
            bool substituted = false;

            if (pointData.IsTimestampValid())
            {
                dateTime = pointData.Timestamp.DateTime;

                if (pointData.TimestampQualityValid)
                {
                    // Only the invalid and substituted bits are taken from TimestampQuality.
                    TimeQualifiers qualities = (TimeQualifiers)pointData.TimestampQuality;

                    invalid = ((qualities & TimeQualifiers.Invalid) != 0);

                    substituted = ((qualities & TimeQualifiers.Substituted) != 0);
                }
            }

            // Callers reserve three bytes for this write.
            applicationData.BuildDateTimeData(dateTime, invalid, substituted);
        }

        /// <summary>
        /// Reads a seven-byte time at position and advances it; the invalid and substituted flags
        /// become TimeQualifiers bits in timeQuality, which stays 0 when neither is set.
        /// </summary>
        private VelroNex ParseApplicationDateTime(ProtocolDataCollection applicationData, ref int position, out uint timeQuality)
        {
            timeQuality = 0;

            // The isDST output is read but not stored anywhere in the result.
            var velroNex = new VelroNex(applicationData.ParseDateTimeData(ref position, out bool invalid, out bool substituted, out bool isDST));

            // Example: invalid set and substituted clear leaves timeQuality equal to
            // TimeQualifiers.Invalid.
            if (invalid)
                timeQuality |= (uint)TimeQualifiers.Invalid;

            if (substituted)
                timeQuality |= (uint)TimeQualifiers.Substituted;

            return velroNex;
        }

        /// <summary>
        /// Three-byte counterpart for the short time tags; its ParseDateTimeData overload has no
        /// daylight-saving output.
        /// </summary>
        private VelroNex ParseApplicationTime(ProtocolDataCollection applicationData, ref int position, out uint timeQuality)
        {
            timeQuality = 0;

            // Callers check that three bytes are available before calling this.
            VelroNex velroNex = new VelroNex(applicationData.ParseDateTimeData(ref position, out bool invalid, out bool substituted));

            // The flags map to the same TimeQualifiers bits as in the seven-byte reader, so both
            // time forms build back the same way.
            if (invalid)
                timeQuality |= (uint)TimeQualifiers.Invalid;

            if (substituted)
                timeQuality |= (uint)TimeQualifiers.Substituted;

            return velroNex;
        }

        #endregion Public Methods
    }
}
