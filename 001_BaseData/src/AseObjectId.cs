/*
 * Identifies an object by six unsigned slots held in one list, in the order line, RTU, group type,
 * group id, point type and point id. The named properties and the index-based SetValue/GetValue
 * read and write the same list, so a change made one way shows up the other way. Equality, hashing
 * and ordering each walk the list slot by slot, and the ordering is lexicographic with the line
 * slot most significant. Clone builds a new list, so a copy never shares slots with its source.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

namespace BaseData
{
    /// <summary>
    /// 外部Object Id同域系统需用的识别代码
    /// 將未來可能會用到的群組物件識別代碼, 在此預留, 以供未來開發所需
    /// </summary>
    [Serializable]
    public class AseObjectId : ICloneable, IEquatable<AseObjectId>, IComparable<AseObjectId>
    {
        /// <summary>
        /// Default for every slot. Its decimal form 2147483648 is the value named in the
        /// DefaultValue attributes below, so XmlSerializer omits any slot left at this value.
        /// </summary>
        public const uint Any = 0x80000000;
        private List<uint> list;

        public AseObjectId()
        {
            // Every property indexes this list by a fixed position from 0 to 5, so it must hold
            // six entries from construction on.
            list = new List<uint>(new uint[] {Any, Any, Any, Any, Any, Any});
        }

        public AseObjectId(uint lineId, uint rtuId,
            uint groupType, uint groupId, PointType pointType, uint pointId)
        {
            list = new List<uint>(new uint[] { lineId, rtuId, groupType, groupId, (uint) pointType, pointId });
        }

        protected AseObjectId(AseObjectId obj)
        {
            // Copies the elements into a new list, so changing the clone's slots leaves the source
            // untouched.
            list = new List<uint>(obj.list);
        }

        [XmlAttribute]
        [Browsable(false)]
        [Description("Line Id")]
        [DefaultValue(typeof(uint), "2147483648")]
        [Category("Object Id Properties")]
        public uint LineId
        {
            get { return list[0]; }
            set { list[0] = value; }
        }

        [XmlAttribute]
        [Category("Object Id Properties")]
        [DefaultValue(typeof(uint), "2147483648")]
        [Description("RTU Id")]
        public uint RtuId
        {
            get { return list[1]; }
            set { list[1] = value; }
        }

        [XmlAttribute]
        [Category("Object Id Properties")]
        [DefaultValue(typeof(uint), "2147483648")]
        [Description("Group type")]
        public uint GroupType
        {
            get { return list[2]; }
            set { list[2] = value; }
        }

        [XmlAttribute]
        [Category("Object Id Properties")]
        [Description("Group Id")]
        [DefaultValue(typeof(uint), "2147483648")]
        public uint GroupId
        {
            get { return list[3]; }
            set { list[3] = value; }
        }
        
        /// <summary>
        /// Shares slot 4 with PointTypeV1. It is XmlIgnore, so the enum form is not written and
        /// PointTypeV1 carries the number in XML.
        /// </summary>
        [Description("Point type")]
        [XmlIgnore]
        [DefaultValue(typeof(PointType), "2147483648")]
        [Category("Object Id Properties")]
        public PointType PointType
        {
            get { return (PointType)list[4]; }
            set { list[4] = (uint)value; }
        }

        /// <summary>
        /// Raw view of slot 4, written as an XML attribute and hidden from the property grid;
        /// setting it also changes PointType.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(typeof(uint), "2147483648")]
        [Description("Point type")]
        [Browsable(false)]
        [Category("Object Id Properties")]
        public uint PointTypeV1
        {
            get { return list[4]; }
            set { list[4] = value; }
        }

        [Description("Point Id")]
        [XmlAttribute]
        [DefaultValue(typeof(uint), "2147483648")]
        [Category("Object Id Properties")]
        public uint PointId
        {
            get { return list[5]; }
            set { list[5] = value; }
        }

        public static bool operator ==(AseObjectId obj1, AseObjectId obj2)
        {
            // Covers both-null and same-instance. The casts to object below keep the null checks
            // from calling this operator again.
            if (object.ReferenceEquals(obj1, obj2))
            {
                return true;
            }
            if ((object)obj1 == null || (object)obj2 == null)
            {
                return false;
            }
            return obj1.Equals(obj2);
        }

        public static bool operator !=(AseObjectId obj1, AseObjectId obj2)
        {
            return !(obj1 == obj2);
        }

        /// <summary>
        /// Delegates to CompareTo, so a null left side throws NullReferenceException and a null
        /// right side throws ArgumentNullException.
        /// </summary>
        public static bool operator <(AseObjectId obj1, AseObjectId obj2)
        {
            return obj1.CompareTo(obj2) < 0;
        }
        public static bool operator >(AseObjectId obj1, AseObjectId obj2)
        {
            return obj1.CompareTo(obj2) > 0;
        }
        public static bool operator <=(AseObjectId obj1, AseObjectId obj2)
        {
            return obj1.CompareTo(obj2) <= 0;
        }
        public static bool operator >=(AseObjectId obj1, AseObjectId obj2)
        {
            return obj1.CompareTo(obj2) >= 0;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            var objAs = obj as AseObjectId;
            if (objAs == null)
            {
                return false;
            }
            if (list.Count != objAs.list.Count) return false;
            for (int cnt = 0; cnt < list.Count; cnt++)
            {
                if (list[cnt] != objAs.list[cnt])
                    return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            int hash = 0;
            // XOR of all slots, so equal ids always hash alike. The result ignores slot order: ids
            // that differ only by swapping LineId 1 and RtuId 2 share a hash, while Equals still
            // tells them apart.
            foreach (var number in list)
            {
                hash = hash ^ (int)number;
            }
            return hash;
        }

        public override string ToString()
        {
            // LineId is left out of the text, so two ids that differ only in the line slot print
            // the same.
            return "RtuId " + RtuId + " GroupType " + GroupType + " GroupId " + GroupId
                + " PointType " + PointType.ToString() + " PointId " + PointId;
        }

        public void SetValue(ObjectIdIndex index, uint value)
        {
            // The index's numeric value picks the slot; a value outside 0 to 5 makes the list
            // indexer throw ArgumentOutOfRangeException.
            list[(int)index] = value;
        }

        public uint GetValue(ObjectIdIndex index)
        {
            return list[(int)index];
        }

        public object Clone()
        {
            return (Object)new AseObjectId(this);
        }

        public int CompareTo(AseObjectId other)
        {
            if (other == null) throw new ArgumentNullException("other");
            if (this.list.Count != other.list.Count) throw new ArgumentException("AseObjectIds of unequal length.");
            // The first differing slot decides: with LineId 1 against 2 the result is -1 whatever
            // the later slots hold, and six equal slots give 0.
            for (int cnt = 0; cnt < this.list.Count; cnt++)
            {
                if (list[cnt] > other.list[cnt])
                    return 1;
                if (list[cnt] < other.list[cnt])
                    return -1;
            }
            return 0;
        }

        public bool Equals(AseObjectId other)
        {
            if (other == null) return false;
            if (this.list.Count != other.list.Count) return false;
            for (int cnt = 0; cnt < this.list.Count; cnt++)
            {
                if (list[cnt] != other.list[cnt])
                    return false;
            }
            return true;
        }
    }
}
