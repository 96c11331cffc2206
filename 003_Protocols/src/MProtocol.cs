/*
 * Builds the words of one message from an exchange's elements, and matches received words back to
 * exchanges, under the word size, bit order, inversion and CRC settings of TSProtocolDefaults.
 * Both directions go through the nested Walk. BuildWords runs it with Build to append words. Parse
 * runs it with Parse from each candidate message start and keeps the first candidate that is
 * complete and ends where the caller's test says. The public Build and Parse methods only convert
 * between engine words and port form: 8-bit characters, or a raw bit stream led by a start bit.
 * The constructor resolves named links on the shared exchanges in place.
 */
using System;
using System.Collections.Generic;
using BaseData;
using BaseData.Messages;

namespace Protocols
{
    /// <summary>
    /// The engine of the user-defined exchange protocol: it builds the words of an exchange's
    /// request or response and matches received words against the exchanges, as the protocol
    /// description (TSProtocolDefaults) and the components say.
    /// </summary>
    /// <remarks>
    /// A message is the run of an exchange's elements that starts at a position and shares one
    /// direction, followed by the security code. Words are BitsPerWord bits. An asynchronous
    /// protocol carries each word in BitsPerCommWord-bit characters, one port word each; a raw
    /// one sends one start bit after the idle line and then the words as a bit stream.
    /// </remarks>
    public class MProtocol
    {
        private readonly TSProtocolDefaults defaults;
        private readonly TSExchangeCollection exchanges;
        /// <summary>
        /// The CRC degree, meaning the number of bits below the polynomial's top bit. It is 0 when
        /// the polynomial is 0 or 1, and then no security words are built or checked.
        /// </summary>
        private readonly int securityWidth;

        /// <summary>
        /// Creates the engine for a protocol description and the exchanges received words are
        /// matched against, for example those of an exchange file (TSExchangeFileDef).
        /// </summary>
        public MProtocol(TSProtocolDefaults defaults, TSExchangeCollection exchanges)
        {
            if (defaults == null)
            {
                throw new ArgumentNullException("defaults");
            }
            if (exchanges == null)
            {
                throw new ArgumentNullException("exchanges");
            }
            this.defaults = defaults;
            this.exchanges = exchanges;
            // Checked after the fields are set because Bits reads defaults. The limit is 32
            // because words are held in uint.
            if (Bits < 1 || Bits > 32)
            {
                throw new ArgumentException("BitsPerWord must be 1 to 32", "defaults");
            }
            // A character goes into one 8-bit port word, so it holds at most 8 bits; a raw
            // protocol never reads BitsPerCommWord.
            if (IsAsynch() && (CommBits < 1 || CommBits > 8))
            {
                throw new ArgumentException("BitsPerCommWord must be 1 to 8 for an asynchronous protocol", "defaults");
            }
            // The polynomial is written whole (0x11021 for CRC-16-CCITT): its top bit gives the width.
            for (uint polynomial = (uint)defaults.SecurityPolynomial; polynomial > 1; polynomial >>= 1)
                securityWidth++;
            // Links are saved by name only.
            foreach (TSExchange exchange in exchanges)
                foreach (TSExchangeElement element in exchange.Items)
                    if (element.IsLinked() && element.LinkExchange == null)
                    {
                        // When the lookup gives null, LinkExchange stays null and Follow does not
                        // jump through the element.
                        element.LinkExchange = exchanges.Find(e => e.Name == element.Link);
                    }
        }

        /// <summary>
        /// A protocol with stop bits is sent as asynchronous characters; without, as a raw bit stream.
        /// </summary>
        public bool IsAsynch()
        {
            // StopBitsType.Zero is the one value that selects the raw bit stream.
            return defaults.StopBits != StopBitsType.Zero;
        }

        /// <summary>
        /// The raw line idles at mark, or at space in a direction whose sequence is inverted.
        /// </summary>
        public byte Idle1(MessageDirection direction)
        {
            // 0xFF is all mark bits and 0x00 is all space, matching the inversion that
            // BuildExchangeRaw applies to its start and fill bits.
            return Inverted(direction) ? (byte)0x00 : (byte)0xFF;
        }

        /// <summary>
        /// Gives the same idle byte as Idle1 for the direction.
        /// </summary>
        public byte Idle2(MessageDirection direction)
        {
            return Idle1(direction);
        }

        /// <summary>
        /// Builds the characters of the message at the position, one port word (8 bits) each;
        /// null when the exchange cannot be encoded there.
        /// </summary>
        public AseBitArray BuildExchangeWord(TSExchange exchange, uint position, MessageDirection direction,
            TSComponentCollection components, LongCollection values)
        {
            List<uint> words = BuildWords(exchange, position, direction, components, values);
            if (words == null)
            {
                return null;
            }
            // A word wider than a character is split into parts. A 12-bit word in 8-bit characters
            // takes two parts: bits 0-7 and then bits 8-11 with LowByteFirst, or the high part
            // first without it.
            int parts = CommWordsPerWord;
            // Each part is written as an 8-bit port word, so with BitsPerCommWord below 8 the
            // unused high bits are zero.
            AseBitArray bits = new AseBitArray((uint)(words.Count * parts + 8));
            uint offset = 0;
            foreach (uint word in words)
            {
                for (int k = 0; k < parts; k++)
                {
                    int part = LowFirst ? k : parts - 1 - k;
                    bits.SetData0((ushort)((word >> (part * CommBits)) & Mask(CommBits)), ref offset, 8, false);
                }
            }
            return bits;
        }

        /// <summary>
        /// Builds the raw bit stream of the message at the position: a start bit, the words and
        /// idle bits up to a whole byte; null when the exchange cannot be encoded there.
        /// </summary>
        public AseBitArray BuildExchangeRaw(TSExchange exchange, uint position, MessageDirection direction,
            TSComponentCollection components, LongCollection values)
        {
            List<uint> words = BuildWords(exchange, position, direction, components, values);
            if (words == null)
            {
                return null;
            }
            // In an inverted direction every bit on the line is flipped, the start bit and fill
            // bits included.
            uint invert = Inverted(direction) ? 1u : 0u;
            // The total bit count is rounded up to whole bytes: one start bit plus Bits for each
            // word. Two 10-bit words give 1 + 20 = 21 bits, rounded up to 24, so three fill bits
            // follow.
            uint count = (uint)(1 + words.Count * Bits + 7) / 8 * 8;
            AseBitArray bits = new AseBitArray(count / 8 + 8);
            uint offset = 0;
            // Without inversion the start bit is 0, the opposite of the idle level, so the
            // receiver can find where the message begins; ParseExchangeRaw searches for this bit.
            bits.SetData0((ushort)invert, ref offset, 1, false);
            foreach (uint word in words)
            {
                for (int b = 0; b < Bits; b++)
                {
                    // With LowBitFirst, bit 0 goes on the line first; otherwise bit Bits-1 goes
                    // first.
                    uint bit = (word >> (LowBitFirst ? b : Bits - 1 - b)) & 1;
                    bits.SetData0((ushort)(bit ^ invert), ref offset, 1, false);
                }
            }
            // The fill bits are at the idle level, so the line looks idle after the message.
            while (offset < count)
                bits.SetData0((ushort)(1 - invert), ref offset, 1, false);
            return bits;
        }

        /// <summary>
        /// Matches received port words (as ProtocolDataCollection's conversion to AseBitArray gives
        /// them) against the exchange at the position, then against every exchange. On a match the
        /// exchange and the position after the message are returned through the references; when
        /// the words end before the message, null, with numParsed the port words it needs.
        /// </summary>
        public TSExchangeMessage ParseExchangeWord(AseBitArray words, bool endOfMessage, ref TSExchange exchange,
            ref uint position, MessageDirection direction, TSComponentCollection components, ref int numParsed)
        {
            // Each port word is a 152-bit record: the 64-bit word, its 16-bit status, its 8-bit
            // count and the word again.
            int received = (int)(words.BitCount / 152);
            // Characters are regrouped into words the same way BuildExchangeWord split them.
            int parts = CommWordsPerWord;
            List<uint> values = new List<uint>();
            List<LineStatus> status = new List<LineStatus>();
            // A trailing group of fewer than parts characters is not made into a word.
            for (int i = 0; i + parts <= received; i += parts)
            {
                uint word = 0;
                LineStatus wordStatus = LineStatus.None;
                for (int k = 0; k < parts; k++)
                {
                    uint offset = (uint)(i + k) * 152;
                    // The first 16 bits of the record's word field are read and masked to
                    // BitsPerCommWord; skipping 48 more bits moves past the 64-bit field to the
                    // status.
                    uint part = words.GetData0(ref offset, 16, false) & Mask(CommBits);
                    offset += 48;
                    // The status flags of all characters in a word are OR-ed together, so an error
                    // on any part marks the whole word.
                    wordStatus |= (LineStatus)words.GetData0(ref offset, 16, false);
                    word |= part << ((LowFirst ? k : parts - 1 - k) * CommBits);
                }
                // The last part can carry bits beyond BitsPerWord, for example a 12-bit word in
                // two 8-bit characters, so the word is masked.
                values.Add(word & WordMask);
                status.Add(wordStatus);
            }
            int need, used;
            // The ends test accepts only a message that uses every received character: with 2
            // parts and 6 characters, only a 3-word message.
            TSExchangeMessage message = Parse(values, status, total => total * parts == received, endOfMessage,
                ref exchange, ref position, direction, components, out need, out used);
            // need counts words and is turned into port words: 3 words of 2 characters each give
            // 6.
            numParsed = need * parts;
            return message;
        }

        /// <summary>
        /// Matches a received raw bit stream as ParseExchangeWord does; numParsed counts 8-bit port
        /// words, and the stream's StartTime and LastTime are set to those of the message's first
        /// and last bit.
        /// </summary>
        public TSExchangeMessage ParseExchangeRaw(AseTimestampBitArray bits, bool endOfMessage, ref TSExchange exchange,
            ref uint position, MessageDirection direction, TSComponentCollection components, ref int numParsed)
        {
            uint invert = Inverted(direction) ? 1u : 0u;
            uint count = bits.BitCount;
            // Bits before the first start-level bit (0, or 1 when inverted) are idle and skipped.
            // If no start bit is found, nothing is parsed and numParsed stays 0.
            uint start = 0;
            uint timestamp = 0;
            while (start < count && ReadBit(bits, start, out timestamp) != invert)
                start++;
            numParsed = 0;
            if (start == count)
            {
                return null;
            }
            List<uint> words = new List<uint>();
            List<LineStatus> status = new List<LineStatus>();
            // Words are read from just after the start bit for as long as a whole word fits; raw
            // words carry no line status.
            for (uint at = start + 1; at + Bits <= count; at += (uint)Bits)
            {
                uint word = 0;
                for (int b = 0; b < Bits; b++)
                    word |= (ReadBit(bits, at + (uint)b, out timestamp) ^ invert) << (LowBitFirst ? b : Bits - 1 - b);
                words.Add(word);
                status.Add(LineStatus.None);
            }
            // A raw message is accepted only when no start-level bit follows its last word, which
            // means the rest of the stream is idle.
            Func<int, bool> idleAfter = total =>
            {
                for (uint at = start + 1 + (uint)(total * Bits); at < count; at++)
                    if (ReadBit(bits, at, out timestamp) == invert)
                    {
                        return false;
                    }
                return true;
            };
            int need, used;
            TSExchangeMessage message = Parse(words, status, idleAfter, endOfMessage,
                ref exchange, ref position, direction, components, out need, out used);
            if (need > 0)
            {
                // Bits up to the start bit, plus the start bit, plus the needed words, rounded up
                // to bytes. For start 3, need 2 and 10-bit words: (3 + 1 + 20 + 7) / 8 = 3.
                numParsed = (int)((start + 1 + need * Bits + 7) / 8);
            }
            if (message != null)
            {
                // StartTime takes the start bit's timestamp, and LastTime takes that of bit start
                // + used*Bits, the last bit of the message's last word.
                ReadBit(bits, start, out timestamp);
                bits.StartTime = timestamp;
                ReadBit(bits, start + (uint)(used * Bits), out timestamp);
                bits.LastTime = timestamp;
            }
            return message;
        }

        private int Bits { get { return defaults.BitsPerWord; } }

        private int CommBits { get { return defaults.BitsPerCommWord; } }

        /// <summary>
        /// Characters per word, rounded up: 12-bit words in 8-bit characters take 2, and 8-bit
        /// words take 1.
        /// </summary>
        private int CommWordsPerWord { get { return (Bits + CommBits - 1) / CommBits; } }

        private uint WordMask { get { return Mask(Bits); } }

        /// <summary>
        /// Parts of a value that spans several words or characters go low part first.
        /// </summary>
        private bool LowFirst { get { return (defaults.ProtocolProperties & ProtocolDefaultProperties.LowByteFirst) != 0; } }

        private bool LowBitFirst { get { return (defaults.ProtocolProperties & ProtocolDefaultProperties.LowBitFirst) != 0; } }

        /// <summary>
        /// Words the CRC needs, rounded up: a 16-bit CRC in 10-bit words takes 2.
        /// </summary>
        private int SecurityWords { get { return (securityWidth + Bits - 1) / Bits; } }

        private static uint Mask(int bits)
        {
            // C# masks a uint shift count to 5 bits, so a shift by 32 would be a shift by 0; the
            // full width is handled separately.
            return bits >= 32 ? uint.MaxValue : (1u << bits) - 1;
        }

        private bool Inverted(MessageDirection direction)
        {
            // Only MasterSlave and SlaveMaster have an inversion flag; any other direction, None
            // included, gets flag 0 and is not inverted.
            ProtocolDefaultProperties flag = direction == MessageDirection.MasterSlave ? ProtocolDefaultProperties.InvertSeqReq
                : direction == MessageDirection.SlaveMaster ? ProtocolDefaultProperties.InvertSeqRsp : 0;
            return (defaults.ProtocolProperties & flag) != 0;
        }

        /// <summary>
        /// Reads one bit and keeps the low 16 bits of its timestamp. at is passed by value, so the
        /// caller's index does not move.
        /// </summary>
        private static uint ReadBit(AseTimestampBitArray bits, uint at, out uint timestamp)
        {
            timestamp = 0;
            uint value = bits.GetData0(ref at, 1, ref timestamp, false);
            timestamp &= 0xFFFF;
            return value;
        }

        /// <summary>
        /// Jumps when the element at the position is a resolved link, moving to position 0 of the
        /// linked exchange. It jumps once, so a link that leads to another link is not followed
        /// further. In every other case both references are left as they are.
        /// </summary>
        private static void Follow(ref TSExchange exchange, ref uint position)
        {
            if (exchange != null && position < exchange.Items.Count)
            {
                TSExchangeElement element = exchange.Items[(int)position];
                if (element.ExchangeElementType == ExchangeElementType.Link && element.LinkExchange != null)
                {
                    exchange = element.LinkExchange;
                    position = 0;
                }
            }
        }

        /// <summary>
        /// The elements from the position that share its direction, or null when the position is
        /// past the end or holds the other direction.
        /// </summary>
        private static List<TSExchangeElement> Sequence(TSExchange exchange, uint position, MessageDirection direction)
        {
            if (exchange == null || position >= exchange.Items.Count)
            {
                return null;
            }
            // The run takes the direction of its first element. MessageDirection.None accepts
            // either direction here; BuildWords rejects None afterwards.
            Direction first = exchange.Items[(int)position].Direction;
            if (direction != MessageDirection.None && first != (direction == MessageDirection.MasterSlave ? Direction.Req : Direction.Rsp))
            {
                return null;
            }
            List<TSExchangeElement> sequence = new List<TSExchangeElement>();
            // The run stops at the first element of the other direction, so a request and its
            // response are separate messages.
            for (int i = (int)position; i < exchange.Items.Count && exchange.Items[i].Direction == first; i++)
                sequence.Add(exchange.Items[i]);
            return sequence;
        }

        private List<uint> BuildWords(TSExchange exchange, uint position, MessageDirection direction,
            TSComponentCollection components, LongCollection values)
        {
            // The link is followed first, so building at a link position builds the first message
            // of the linked exchange, with that exchange's Values.
            Follow(ref exchange, ref position);
            List<TSExchangeElement> sequence = Sequence(exchange, position, direction);
            if (sequence == null || direction == MessageDirection.None)
            {
                return null;
            }
            // Starts with an empty word list and no status, because Build only appends words.
            Walk walk = new Walk(this, sequence[0].Direction, components, new List<uint>(), null);
            // A component takes the value given, else the exchange's, else the element's own bits.
            for (int i = 0; i < walk.Values.Count; i++)
            {
                // int.MinValue marks a value not given. For two slots, caller values {5} and
                // exchange values {1, 2} give 5 and 2. A slot with no value from either source
                // stays int.MinValue.
                int value = (values != null && i < values.Count) ? values[i] : int.MinValue;
                walk.Values[i] = (value == int.MinValue && i < exchange.Values.Count) ? exchange.Values[i] : value;
            }
            // Build fails on an element type it does not build, or on a repeat count that is
            // unknown or out of range; no words are returned then.
            if (!walk.Run(sequence, 0, sequence.Count, walk.Build))
            {
                return null;
            }
            if (walk.Secured)
            {
                // The CRC covers every word built, and its words are appended after them in the
                // SecurityHighFirst order.
                ulong code = Crc(walk.Words, walk.Words.Count);
                for (int k = 0; k < SecurityWords; k++)
                    walk.Words.Add((uint)(code >> (SecurityShift(k) * Bits)) & WordMask);
            }
            return walk.Words;
        }

        /// <summary>
        /// Tries the caller's exchange and position first, then every message start of every
        /// exchange in list order, and returns the first candidate that parses, is complete and
        /// passes ends. need keeps the smallest word count asked for by an incomplete candidate,
        /// and used is the matched message's word count.
        /// </summary>
        private TSExchangeMessage Parse(List<uint> words, List<LineStatus> status, Func<int, bool> ends, bool endOfMessage,
            ref TSExchange exchange, ref uint position, MessageDirection direction, TSComponentCollection components,
            out int need, out int used)
        {
            need = 0;
            used = 0;
            List<KeyValuePair<TSExchange, uint>> candidates = new List<KeyValuePair<TSExchange, uint>>();
            if (exchange != null)
            {
                candidates.Add(new KeyValuePair<TSExchange, uint>(exchange, position));
            }
            // A message start is element 0, or any element whose direction differs from the
            // element before it.
            foreach (TSExchange each in exchanges)
                for (int i = 0; i < each.Items.Count; i++)
                    if (i == 0 || each.Items[i].Direction != each.Items[i - 1].Direction)
                    {
                        candidates.Add(new KeyValuePair<TSExchange, uint>(each, (uint)i));
                    }

            foreach (KeyValuePair<TSExchange, uint> candidate in candidates)
            {
                TSExchange matched = candidate.Key;
                uint at = candidate.Value;
                // A candidate at a link is parsed as the first message of the linked exchange, and
                // on a match the references point into that exchange.
                Follow(ref matched, ref at);
                List<TSExchangeElement> sequence = Sequence(matched, at, direction);
                if (sequence == null)
                {
                    continue;
                }
                Walk walk = new Walk(this, sequence[0].Direction, components, words, status);
                // Values the words do not carry (a response's count asked in the request) are the exchange's.
                for (int i = 0; i < walk.Values.Count && i < matched.Values.Count; i++)
                    walk.Values[i] = matched.Values[i];
                if (!walk.Run(sequence, 0, sequence.Count, walk.Parse))
                {
                    continue;
                }
                // After a Stop the repeat count is unknown, so one word past those counted is
                // asked for; otherwise the total is the data words plus the CRC words.
                int total = walk.Stop ? walk.Index + 1 : walk.Index + (walk.Secured ? SecurityWords : 0);
                // An incomplete candidate is skipped but its need is kept, the smallest one
                // winning: candidates needing 7 and 5 words leave need at 5. At end of message no
                // need is reported.
                if (walk.Short || walk.Stop || total > words.Count)
                {
                    if (!endOfMessage && (need == 0 || total < need))
                    {
                        need = total;
                    }
                    continue;
                }
                // A complete parse that does not end where the input ends, as ends judges it, is
                // no match, and the next candidate is tried.
                if (!ends(total))
                {
                    continue;
                }

                TSExchangeMessage message = walk.Message;
                if (walk.Secured)
                {
                    // The received CRC is put together in SecurityHighFirst order and compared
                    // with the CRC computed over the data words. A mismatch still returns the
                    // message, but flags each CRC word with Security and sets
                    // MESSAGE_SECURITY_ERROR.
                    ulong code = 0;
                    for (int k = 0; k < SecurityWords; k++)
                        code |= (ulong)words[walk.Index + k] << (SecurityShift(k) * Bits);
                    bool bad = code != Crc(words, walk.Index);
                    for (int k = 0; k < SecurityWords; k++)
                        message.AppendRaw(words[walk.Index + k], status[walk.Index + k] | LineStatus.SecurityWord
                            | (bad ? LineStatus.Security : LineStatus.None), message.ParsedElements.Count, 0, false);
                    if (bad)
                    {
                        message.ErrorCode |= (int)MessageError.MESSAGE_SECURITY_ERROR;
                    }
                }
                // The direction comes from the matched run, which matters when the caller passed
                // None.
                message.Direction = sequence[0].Direction == Direction.Req ? MessageDirection.MasterSlave : MessageDirection.SlaveMaster;
                message.Name = matched.Name;
                message.Displayable = matched.Display;
                message.CauseEvent = matched.Event;
                // Every component value is kept, including those taken from the exchange and any
                // that are still int.MinValue.
                message.ValueVector.AddRange(walk.Values);
                uint functionMask = defaults.MessageFunctionMask;
                // MessageFunctionOffset is a word index within the message. The function is the
                // masked bits shifted down to bit 0: mask 0x0F0 and word 0x3A5 give 0xA.
                if (functionMask != 0 && defaults.MessageFunctionOffset >= 0 && defaults.MessageFunctionOffset < total)
                {
                    uint function = words[defaults.MessageFunctionOffset] & functionMask;
                    for (; (functionMask & 1) == 0; functionMask >>= 1) function >>= 1;
                    message.Function = (int)function;
                }
                // The references move to the matched exchange and to the element after the run,
                // ready for matching the next message.
                exchange = matched;
                position = at + (uint)sequence.Count;
                used = total;
                return message;
            }
            return null;
        }

        private int SecurityShift(int k)
        {
            // SecurityHighFirst puts the CRC's high word first: with two 10-bit words, the first
            // word carries CRC bits 10-19.
            return defaults.SecurityHighFirst ? SecurityWords - 1 - k : k;
        }

        /// <summary>
        /// CRC of the first count words, each fed high bit first; SecurityType sends it inverted.
        /// </summary>
        private ulong Crc(List<uint> words, int count)
        {
            // A bit-serial CRC that feeds Bits bits per word, with the polynomial's top bit
            // dropped: 0x11021 at width 16 uses 0x1021.
            ulong mask = (1UL << securityWidth) - 1;
            ulong polynomial = (uint)defaults.SecurityPolynomial & mask;
            ulong crc = (uint)defaults.SecurityInit & mask;
            for (int i = 0; i < count; i++)
            {
                for (int b = Bits - 1; b >= 0; b--)
                {
                    // The next message bit is XOR-ed with the CRC's top bit; when the result is 1,
                    // the shifted CRC is XOR-ed with the polynomial.
                    ulong feed = ((words[i] >> b) & 1) ^ (crc >> (securityWidth - 1));
                    crc = (crc << 1) & mask;
                    if (feed != 0)
                    {
                        crc ^= polynomial;
                    }
                }
            }
            return defaults.SecurityType ? ~crc & mask : crc;
        }

        #region Component and point values

        /// <summary>
        /// A component's bits in a word are its Mask, or the whole word when Mask is 0, and never
        /// go beyond BitsPerWord.
        /// </summary>
        private uint FieldMask(TSComponent component)
        {
            return (component.Mask != 0 ? component.Mask : WordMask) & WordMask;
        }

        private static int FieldShift(TSComponent component)
        {
            // Only 0 to 31 is used as a shift, matching a word of at most 32 bits.
            return component.Shift1 & 31;
        }

        private int FieldWidth(TSComponent component)
        {
            // Counts from bit 0 of the shifted mask up to its highest bit, gaps included: mask
            // 0x0F0 with shift 4 gives 4.
            int width = 0;
            for (uint field = FieldMask(component) >> FieldShift(component); field != 0; field >>= 1) width++;
            return width;
        }

        /// <summary>
        /// Picks the request flag for Req and the response flag for any other direction.
        /// </summary>
        private static bool Flag(TSComponent component, Direction direction, ComponentInversions request, ComponentInversions response)
        {
            return (component.Inversion & (direction == Direction.Req ? request : response)) != 0;
        }

        /// <summary>
        /// A component value as sent: BCD when the component says so, then negated and inverted
        /// as its flags for the direction say. Other formats are sent as they are.
        /// </summary>
        private static uint Encode(TSComponent component, long value, Direction direction, int width)
        {
            // The order is BCD, then negate, then invert, and Decode undoes them in reverse. For
            // width 8 and value 5 with NegateReq and InvertReq, the sent value is ~(-5) = 4.
            // Decode turns 4 into ~4 & 0xFF = 0xFB, then -0xFB & 0xFF = 5.
            if (component.Format == ComponentFormat.Bcd)
            {
                // (width + 3) / 4 is the number of 4-bit digits the field holds: 8 bits hold 2,
                // and 10 bits hold 3.
                value = (long)ProtocolDataCollection.ConvertToBcd((ulong)value, (width + 3) / 4);
            }
            if (Flag(component, direction, ComponentInversions.NegateReq, ComponentInversions.NegateRsp))
            {
                value = -value;
            }
            if (Flag(component, direction, ComponentInversions.InvertReq, ComponentInversions.InvertRsp))
            {
                value = ~value;
            }
            // Bits beyond the field width are dropped, so a value too large for the field loses
            // its high bits.
            return (uint)value & Mask(width);
        }

        private static long Decode(TSComponent component, uint raw, Direction direction, int width)
        {
            long value = raw;
            if (Flag(component, direction, ComponentInversions.InvertReq, ComponentInversions.InvertRsp))
            {
                value = ~value & Mask(width);
            }
            if (Flag(component, direction, ComponentInversions.NegateReq, ComponentInversions.NegateRsp))
            {
                value = -value & Mask(width);
            }
            if (component.Format == ComponentFormat.Bcd)
            {
                value = (long)ProtocolDataCollection.ConvertFromBcd((ulong)value, (width + 3) / 4);
            }
            return value;
        }

        /// <summary>
        /// Analog and pulse words in the raw format of the defaults; the formats the engine does not
        /// model (Redac, Getac, float) are taken as unsigned.
        /// </summary>
        private long DecodeAnalog(AnalogType type, uint raw)
        {
            // sign is the word's top bit. With 12-bit words, TwosCompliment reads 0xFFF as -1,
            // OnesCompliment reads 0xFFF as 0, and SignMagnitude reads 0x805 as -5.
            uint sign = 1u << (Bits - 1);
            switch (type)
            {
                case AnalogType.TwosCompliment:
                    return (raw & sign) != 0 ? (long)raw - WordMask - 1 : raw;
                case AnalogType.OnesCompliment:
                    return (raw & sign) != 0 ? -(long)(~raw & WordMask) : raw;
                case AnalogType.SignMagnitude:
                    return (raw & sign) != 0 ? -(long)(raw & ~sign) : raw;
                case AnalogType.Bias2048:
                    // The bias is 2048 whatever the word size, so a raw 2048 reads as 0.
                    return (long)raw - 2048;
                case AnalogType.ReverseBias2048:
                    return 2048 - (long)raw;
                case AnalogType.Bcd:
                    return (long)ProtocolDataCollection.ConvertFromBcd(raw, (Bits + 3) / 4);
                default:
                    return raw;
            }
        }

        /// <summary>
        /// The inverse of DecodeAnalog. TwosCompliment and the formats not modelled need only the
        /// final mask, which keeps the low BitsPerWord bits: -1 in 12 bits becomes 0xFFF.
        /// </summary>
        private uint EncodeAnalog(AnalogType type, long value)
        {
            switch (type)
            {
                case AnalogType.OnesCompliment:
                    if (value < 0)
                    {
                        value = ~(-value);
                    }
                    break;
                case AnalogType.SignMagnitude:
                    if (value < 0)
                    {
                        value = -value | (1L << (Bits - 1));
                    }
                    break;
                case AnalogType.Bias2048:
                    value += 2048;
                    break;
                case AnalogType.ReverseBias2048:
                    value = 2048 - value;
                    break;
                case AnalogType.Bcd:
                    value = (long)ProtocolDataCollection.ConvertToBcd((ulong)value, (Bits + 3) / 4);
                    break;
            }
            return (uint)value & WordMask;
        }

        /// <summary>
        /// Control types map to output types. Any other type needs an ElementType member with the
        /// same name, or Enum.Parse throws ArgumentException.
        /// </summary>
        private static ElementType ParsedType(ExchangeElementType type)
        {
            switch (type)
            {
                case ExchangeElementType.DigitalCtl:
                    return ElementType.DigitalOut;
                case ExchangeElementType.AnalogCtl:
                    return ElementType.AnalogOut;
                case ExchangeElementType.PulseCtl:
                    return ElementType.PulseOut;
                default:
                    return (ElementType)Enum.Parse(typeof(ElementType), type.ToString());
            }
        }

        /// <summary>
        /// A point number is offset by the defaults' first point of its kind. Other element types
        /// get PointType.Unknown and keep the number as it is.
        /// </summary>
        private AseObjectId PointId(ExchangeElementType type, uint number)
        {
            AseObjectId id = new AseObjectId();
            switch (type)
            {
                case ExchangeElementType.Analog:
                    id.PointType = PointType.AnalogInput;
                    number += (uint)defaults.FirstAnalogPoint;
                    break;
                case ExchangeElementType.Digital:
                    id.PointType = PointType.DigitalInput;
                    number += (uint)defaults.FirstDigitalPoint;
                    break;
                case ExchangeElementType.Pulse:
                    id.PointType = PointType.AccumulatorInput;
                    number += (uint)defaults.FirstPulsePoint;
                    break;
                case ExchangeElementType.Mcd:
                    id.PointType = PointType.StatusMemoryInput;
                    number += (uint)defaults.FirstMcdPoint;
                    break;
                default:
                    id.PointType = PointType.Unknown;
                    break;
            }
            id.PointId = number;
            return id;
        }

        /// <summary>
        /// Points a word carries: a digital word one per bit, an MCD word one per two bits.
        /// </summary>
        private uint PointsPerWord(ExchangeElementType type)
        {
            // With 12-bit words, a digital word counts 12 points and an MCD word counts 6. A 1-bit
            // word still counts 1 for MCD.
            return type == ExchangeElementType.Digital ? (uint)Bits : type == ExchangeElementType.Mcd ? (uint)Math.Max(1, Bits / 2) : 1u;
        }

        #endregion

        /// <summary>
        /// One pass over a sequence, building words or parsing them, with the component values
        /// met so far.
        /// </summary>
        private class Walk
        {
            /// <summary>
            /// Run drives the elements and hands each one to Build or Parse, which read and update
            /// Values, Words, Index and the flags of this object.
            /// </summary>
            private readonly MProtocol engine;
            private readonly Direction direction;
            private readonly TSComponentCollection components;
            private readonly List<LineStatus> status;
            /// <summary>
            /// The next point number for each element kind, advanced by PointsPerWord after each
            /// parsed word, so points of one kind keep counting across elements and repeats.
            /// </summary>
            private readonly Dictionary<ExchangeElementType, uint> points = new Dictionary<ExchangeElementType, uint>();

            /// <summary>
            /// The words being built, or the received words when parsing.
            /// </summary>
            public readonly List<uint> Words;
            /// <summary>
            /// Component values by component index; Value() gives int.MinValue for an index outside
            /// them.
            /// </summary>
            public readonly LongCollection Values;
            /// <summary>
            /// Filled only by Parse, through Take and Parsed.
            /// </summary>
            public readonly TSExchangeMessage Message = new TSExchangeMessage();
            /// <summary>
            /// The next word.
            /// </summary>
            public int Index;
            /// <summary>
            /// The received words ended before the sequence.
            /// </summary>
            public bool Short;
            /// <summary>
            /// A repeat count is in words not yet received.
            /// </summary>
            public bool Stop;
            public bool Secured;

            public Walk(MProtocol engine, Direction direction, TSComponentCollection components, List<uint> words, List<LineStatus> status)
            {
                this.engine = engine;
                this.direction = direction;
                // A missing component collection is treated as empty.
                this.components = components ?? new TSComponentCollection();
                this.status = status;
                Words = words;
                Values = new LongCollection(this.components.Count);
                Secured = engine.securityWidth > 0;
            }

            /// <summary>
            /// An index outside the values gives int.MinValue; for example, a Misc of 0 gives index
            /// -1.
            /// </summary>
            private int Value(int index)
            {
                return (index >= 0 && index < Values.Count) ? Values[index] : int.MinValue;
            }

            /// <summary>
            /// Runs the elements from..to; a repeat runs the Value elements after it RepeatCount
            /// times, or as often as the component its Misc names (1-based) says when that is 0.
            /// </summary>
            public bool Run(List<TSExchangeElement> sequence, int from, int to, Func<TSExchangeElement, bool> step)
            {
                // A Repeat covers the next element.Value elements, cut off at to. Those elements
                // run count times, and the loop then resumes after them. A repeat at 4 with Value
                // 2 and RepeatCount 3 runs elements 5 and 6 three times and continues at 7.
                for (int i = from; i < to && !Stop; i++)
                {
                    TSExchangeElement element = sequence[i];
                    if (element.ExchangeElementType != ExchangeElementType.Repeat)
                    {
                        if (!step(element))
                        {
                            return false;
                        }
                        continue;
                    }
                    int last = (int)Math.Min(to, i + 1 + Math.Max(0, element.Value));
                    long count = element.RepeatCount != 0 ? element.RepeatCount : Value((int)element.Misc - 1);
                    // When the count is unknown because the received words ran short, the walk
                    // stops without failing so that Parse asks for more words. An unknown count in
                    // any other case fails the run.
                    if (count == int.MinValue)
                    {
                        Stop = Short;
                        return Short;
                    }
                    // A negative count, or one above 65535, fails the run.
                    if (count < 0 || count > 65535)
                    {
                        return false;
                    }
                    // Nested repeats recurse, each over its own element range.
                    for (long k = 0; k < count && !Stop; k++)
                        if (!Run(sequence, i + 1, last, step))
                        {
                            return false;
                        }
                    i = last - 1;
                }
                return true;
            }

            public bool Build(TSExchangeElement element)
            {
                // RepeatCount also gives the number of words an element takes.
                int count = (int)element.RepeatCount;
                switch (element.ExchangeElementType)
                {
                    case ExchangeElementType.Constant:
                    case ExchangeElementType.FillIn:
                        // The element's Value is the base word, and each referenced component with
                        // a known value overwrites its field. Base 0x100 with a component of mask
                        // 0x0F0, shift 4 and value 3 gives 0x130. Only the first 32 components can
                        // be referenced.
                        uint word = (uint)element.Value & engine.WordMask;
                        for (int i = 0; i < components.Count && i < 32; i++)
                        {
                            if (!element.IsComponentReferenced(i) || Value(i) == int.MinValue)
                            {
                                continue;
                            }
                            uint field = engine.FieldMask(components[i]);
                            uint value = Encode(components[i], Value(i), direction, engine.FieldWidth(components[i]));
                            word = (word & ~field) | ((value << FieldShift(components[i])) & field);
                        }
                        for (int k = 0; k < count; k++) Put(1, word);
                        return true;
                    case ExchangeElementType.Data:
                    case ExchangeElementType.DigitalCtl:
                    case ExchangeElementType.AnalogCtl:
                    case ExchangeElementType.PulseCtl:
                    case ExchangeElementType.DeadBand:
                        // One value spans count words, so count times BitsPerWord must fit in 32
                        // bits; at most two 16-bit words, for example.
                        if (count * engine.Bits > 32)
                        {
                            return false;
                        }
                        // Misc names the component, 1-based. A known value replaces the element's
                        // Value and is encoded over the whole span.
                        int component = (int)element.Misc - 1;
                        long data = element.Value;
                        if (Value(component) != int.MinValue)
                        {
                            data = Encode(components[component], Value(component), direction, count * engine.Bits);
                        }
                        if (count > 0)
                        {
                            // Put splits the span into count words in the LowByteFirst order: two
                            // 8-bit words of 0x1234 go out as 0x34, 0x12 with LowFirst.
                            Put(count, (ulong)data & Mask(count * engine.Bits));
                        }
                        return true;
                    case ExchangeElementType.Analog:
                    case ExchangeElementType.Pulse:
                        AnalogType type = element.ExchangeElementType == ExchangeElementType.Analog ? engine.defaults.AnalogType : engine.defaults.PulseType;
                        // Each word repeats the element's Value in the analog or pulse format the
                        // defaults set.
                        for (int k = 0; k < count; k++) Put(1, engine.EncodeAnalog(type, element.Value));
                        return true;
                    case ExchangeElementType.Digital:
                    case ExchangeElementType.Mcd:
                    case ExchangeElementType.Points:
                        // Point words are sent as the element's Value, masked to the word,
                        // RepeatCount times.
                        for (int k = 0; k < count; k++) Put(1, (ulong)element.Value & engine.WordMask);
                        return true;
                    case ExchangeElementType.NoSecurity:
                        // Turns the CRC off for this message and adds no word.
                        Secured = false;
                        return true;
                    default:
                        // Any other type fails the build, including a Link within the run.
                        return false;
                }
            }

            public bool Parse(TSExchangeElement element)
            {
                // RepeatCount is the number of words taken, as in Build.
                int count = (int)element.RepeatCount;
                ulong raw;
                switch (element.ExchangeElementType)
                {
                    case ExchangeElementType.Constant:
                    case ExchangeElementType.FillIn:
                        for (int k = 0; k < count; k++)
                        {
                            // A missing word has marked the walk Short and advanced Index. The
                            // loop goes on so that Index counts every word the element needs.
                            if (!Take(1, out raw))
                            {
                                continue;
                            }
                            // fields collects the bits of all referenced components, which the
                            // constant check then leaves out.
                            uint fields = 0;
                            for (int i = 0; i < components.Count && i < 32; i++)
                            {
                                if (!element.IsComponentReferenced(i))
                                {
                                    continue;
                                }
                                uint field = engine.FieldMask(components[i]);
                                fields |= field;
                                // The value of each referenced component is read from its field,
                                // replacing any value known before.
                                Values[i] = (int)Decode(components[i], ((uint)raw & field) >> FieldShift(components[i]),
                                    direction, engine.FieldWidth(components[i]));
                            }
                            // A Constant matches only when every bit outside the component fields
                            // equals its Value; a FillIn accepts anything there. With Value 0x100
                            // and a 0x0F0 field, 0x130 matches and 0x230 does not.
                            if (element.ExchangeElementType == ExchangeElementType.Constant
                                && (((uint)raw ^ (uint)element.Value) & ~fields & engine.WordMask) != 0)
                            {
                                return false;
                            }
                            Parsed(element, (long)raw, new AseObjectId(), 1);
                        }
                        return true;
                    case ExchangeElementType.Data:
                    case ExchangeElementType.DigitalCtl:
                    case ExchangeElementType.AnalogCtl:
                    case ExchangeElementType.PulseCtl:
                    case ExchangeElementType.DeadBand:
                        if (count * engine.Bits > 32)
                        {
                            return false;
                        }
                        // Zero words, or words not yet received, leave the element unparsed but
                        // keep the run going; in the second case Take has already set Short.
                        if (count == 0 || !Take(count, out raw))
                        {
                            return true;
                        }
                        int component = (int)element.Misc - 1;
                        long data = (long)raw;
                        // A Misc of 0, or one out of range, keeps the raw value and sets no
                        // component.
                        if (component >= 0 && component < components.Count)
                        {
                            data = Decode(components[component], (uint)raw, direction, count * engine.Bits);
                            Values[component] = (int)data;
                        }
                        Parsed(element, data, new AseObjectId(), count);
                        return true;
                    case ExchangeElementType.Analog:
                    case ExchangeElementType.Pulse:
                    case ExchangeElementType.Digital:
                    case ExchangeElementType.Mcd:
                    case ExchangeElementType.Points:
                        ExchangeElementType kind = element.ExchangeElementType;
                        for (int k = 0; k < count; k++)
                        {
                            if (!Take(1, out raw))
                            {
                                continue;
                            }
                            // Analog and pulse words are decoded with the defaults' format, and
                            // other point words keep their raw value.
                            long value = kind == ExchangeElementType.Analog ? engine.DecodeAnalog(engine.defaults.AnalogType, (uint)raw)
                                : kind == ExchangeElementType.Pulse ? engine.DecodeAnalog(engine.defaults.PulseType, (uint)raw) : (long)raw;
                            uint next;
                            points.TryGetValue(kind, out next);
                            points[kind] = next + engine.PointsPerWord(kind);
                            // The value of component ComponentStartIndex is added to the point
                            // numbers, and an unknown or negative value adds nothing. With start
                            // 10 and 8-bit digital words, the second word's points start at 18,
                            // plus FirstDigitalPoint.
                            int start = Value(engine.defaults.ComponentStartIndex);
                            Parsed(element, value, engine.PointId(kind, next + (uint)Math.Max(0, start)), 1);
                        }
                        return true;
                    case ExchangeElementType.NoSecurity:
                        Secured = false;
                        return true;
                    default:
                        return false;
                }
            }

            /// <summary>
            /// Splits a value into count words of BitsPerWord bits each; with LowByteFirst the low
            /// word goes first.
            /// </summary>
            private void Put(int count, ulong value)
            {
                for (int k = 0; k < count; k++)
                    Words.Add((uint)(value >> ((engine.LowFirst ? k : count - 1 - k) * engine.Bits)) & engine.WordMask);
            }

            /// <summary>
            /// Takes count received words as one value, each kept as a raw element of the parsed
            /// element that follows; false when they have not all been received.
            /// </summary>
            private bool Take(int count, out ulong value)
            {
                value = 0;
                if (Index + count > Words.Count)
                {
                    Index += count;
                    Short = true;
                    return false;
                }
                for (int k = 0; k < count; k++)
                {
                    // Each raw word records the index the next parsed element will get and the
                    // size of its span, which ties the raw words to the element Parsed appends.
                    Message.AppendRaw(Words[Index + k], status[Index + k], Message.ParsedElements.Count, count, false);
                    // Words are joined in the order Put splits them: Take(2) of 0x34, 0x12 with
                    // 8-bit words and LowFirst gives 0x1234.
                    value |= (ulong)Words[Index + k] << ((engine.LowFirst ? k : count - 1 - k) * engine.Bits);
                }
                Index += count;
                return true;
            }

            /// <summary>
            /// Records the value as a 32-bit AseTypeData linked to the last count raw words. The
            /// display format is cast straight to ElementDisplay, so the two enums must keep the
            /// same numeric values.
            /// </summary>
            private void Parsed(TSExchangeElement element, long value, AseObjectId id, int count)
            {
                Message.AppendParsed(Message.ParsedElements.Count, new AseTypeData(value, 32), id,
                    ParsedType(element.ExchangeElementType), (ElementDisplay)(int)element.DisplayFormat,
                    ElementFormats.None, Message.RawElements.Count - count, count, false);
            }
        }
    }
}
