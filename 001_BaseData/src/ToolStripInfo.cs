/*
 * Records a tool strip's name and location, taken from a ToolStrip or set through the properties,
 * and persists them as XML attributes. Only Name and the X coordinate, exposed as Offset, are
 * written. A deserialized instance therefore keeps the Y of the Point.Empty set in the
 * parameterless constructor, which is 0. Equality and ordering look only at the location, never at
 * the name.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace BaseData
{
    /// <summary>
    /// 儲存功能列位置以及名稱的子類別
    /// </summary>
    [Serializable]
    public class ToolStripInfo : IComparable<ToolStripInfo>
    {
        private string name;
        private Point location;

        /// <summary>
        /// 功能列名稱
        /// </summary>
        [XmlAttribute]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// 功能列座標
        /// </summary>
        [XmlIgnore]
        public Point Location
        {
            get { return location; }
            set { location = value; }
        }

        [XmlAttribute]
        public int Offset
        {
            get { return location.X; }
            // Point is a value type, so X is set on the field itself; going through Location would
            // change only a returned copy.
            set { location.X = value; }
        }

        /// <summary>
        /// 無參數建構子
        /// </summary>
        public ToolStripInfo()
        {
            Name = String.Empty;
            Location = Point.Empty;
        }

        /// <summary>
        /// 帶功能列參數建構子
        /// </summary>
        public ToolStripInfo(ToolStrip ts)
        {
            if (ts == null) throw new ArgumentNullException("ts");
            Name = ts.Name;
            Location = ts.Location;
        }

        /// <summary>
        /// Equals
        /// </summary>
        public override bool Equals(object obj)
        {
            // Two entries with different names but the same location count as equal.
            return obj is ToolStripInfo && this.Location.Equals(((ToolStripInfo)obj).Location);
        }

        /// <summary>
        /// HashCode
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public static bool operator ==(ToolStripInfo obj1, ToolStripInfo obj2)
        {
            if (object.ReferenceEquals(obj1, obj2))
            {
                return true;
            }
            if ((object)obj1 == null || (object)obj2 == null)
            {
                return false;
            }
            return obj1.Equals((object)obj2);
        }

        public static bool operator !=(ToolStripInfo obj1, ToolStripInfo obj2)
        {
            return !(obj1 == obj2);
        }

        public static bool operator <(ToolStripInfo obj1, ToolStripInfo obj2)
        {
            return obj1.CompareTo(obj2) < 0;
        }
        public static bool operator >(ToolStripInfo obj1, ToolStripInfo obj2)
        {
            return obj1.CompareTo(obj2) > 0;
        }
        public static bool operator <=(ToolStripInfo obj1, ToolStripInfo obj2)
        {
            return obj1.CompareTo(obj2) <= 0;
        }
        public static bool operator >=(ToolStripInfo obj1, ToolStripInfo obj2)
        {
            return obj1.CompareTo(obj2) >= 0;
        }

        public int CompareTo(ToolStripInfo other)
        {
            // Orders by X, then by Y. For example, (10,5) against (10,2) gives 3, so the first
            // sorts after the second. A null other throws NullReferenceException.
            if (this.Location.X == other.Location.X)
                return this.Location.Y - other.Location.Y;
            else
                return this.Location.X - other.Location.X;
        }
    }
}
