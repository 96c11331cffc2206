using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using BaseData.Dnp;

namespace BaseData
{
	/// <summary>
	/// Base class for application objects.
	/// </summary>
	[Serializable]
	[XmlType(TypeName = "APObject")]
	public class DnpAPObject : ICloneable
	{
		#region Public Constructors

		/// <summary>
		/// Default Constructor.
		/// </summary>
		public DnpAPObject()
		{
			// All four vectors are created up front so ResizeIndex, the Specified properties and
			// the copy constructor can use them without null checks.
			Qualifier = new APQualifier();
			this.valueVector = new AseTypeDataCollection();
			this.incrementVector = new AseTypeDataCollection();
			this.indexVector = new LongCollection();
			this.pointDataVector = new AsePointDataCollection();
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="type">Group type to construct.</param>
		/// <param name="variation">Variation to use.</param>
		/// <param name="qualifier"><i>Qualifier Code</i></param>
		public DnpAPObject(APObjectType type, int variation,
			APQualifier qualifier) : this()
		{
			this.GroupType = type;
			this.Variation = variation;
			this.Qualifier = qualifier;
			// Index is sized to Range1 only when the qualifier prefix is an index form; other
			// qualifiers leave it empty.
			ResizeIndex();
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="type">Group type to construct.</param>
		/// <param name="variation">Variation to use.</param>
		/// <param name="qualifier"><i>Qualifier Code</i></param>
		/// <param name="range1">Range field one.</param>
		/// <param name="range2">Range field two.</param>
		public DnpAPObject(APObjectType type, int variation,
			APQualifier qualifier, uint range1, uint range2) : this()
		{
			this.GroupType = type;
			this.Variation = variation;
			this.Qualifier = qualifier;
			this.Range1 = range1;
			this.Range2 = range2;
			ResizeIndex();
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="type">Group type to construct.</param>
		/// <param name="variation">Variation to use.</param>
		/// <param name="qualifier"><i>Qualifier Code</i></param>
		/// <param name="range1">Range field one.</param>
		/// <param name="range2">Range field two.</param>
		/// <param name="value">Variation value.</param>
		/// <param name="increment">Variation increment.</param>
		/// <param name="index">Variation object index.</param>
		public DnpAPObject(APObjectType type, int variation,
			APQualifier qualifier, uint range1, uint range2,
			AseTypeData value, AseTypeData increment, long index) : this()
		{
			this.GroupType = type;
			this.Variation = variation;
			this.Qualifier = qualifier;
			this.Range1 = range1;
			this.Range2 = range2;
			// Value, Increment and Index are cleared before adding so this object always holds
			// exactly one entry in each; ResizeIndex is not called, so Range1 does not size Index
			// here.
			this.Value.Clear();
			this.Increment.Clear();
			this.Index.Clear();
			this.Value.Add(value);
			this.Increment.Add(increment);
			// The long index is cast to int before being added, so values outside the int range
			// lose their high bits.
			this.Index.Add((int) index);
		}

		#endregion

		#region Protected Constructors

		/// <summary>
		/// Construct a new instance of this object based <i>obj</i>.
		/// </summary>
		/// <param name="obj">An object of this type to use as the basis for this object.</param>
		/// <exception cref="ArgumentNullException">Thrown if
		/// <paramref name="obj"/> is a null reference.</exception>
		protected DnpAPObject(DnpAPObject obj) : this()
		{
			if (obj == null)
				throw new ArgumentNullException("obj");

			this.GroupType = obj.GroupType;
			this.Variation = obj.Variation;
			this.Qualifier = obj.Qualifier;
			this.Range1 = obj.Range1;
			this.Range2 = obj.Range2;
			// Each vector is cloned so the copy can be edited without changing the source; the
			// qualifier is copied by assignment.
			this.valueVector = (AseTypeDataCollection) obj.Value.Clone();
			this.incrementVector = (AseTypeDataCollection) obj.Increment.Clone();
			this.indexVector = (LongCollection) obj.Index.Clone();
			this.PointDataVector = (AsePointDataCollection) obj.PointDataVector.Clone();
		}

		#endregion

		#region Type Members

		private APObjectType type;
		private int variation;
		private APQualifier qualifier;
		private uint range1;
		private uint range2;
		private AseTypeDataCollection valueVector;
		private AseTypeDataCollection incrementVector;
		private LongCollection indexVector;
		private AsePointDataCollection pointDataVector;

		#endregion

		#region Public Properties

		/// <summary>
		/// Group Type.
		/// </summary>
		[XmlAttribute(AttributeName = "Type")]
		[Description("Group Type")]
		[Category("Application Object")]
		public APObjectType GroupType
		{
			set { this.type = value; }
			get { return this.type; }
		}

		/// <summary>
		/// Variation Code.
		/// </summary>
		[XmlAttribute]
		[Description("Group Variation")]
		[Category("Application Object")]
		public int Variation
		{
			set { this.variation = value; }
			get { return this.variation; }
		}

		/// <summary>
		/// Qualifier Code.
		/// </summary>
		[XmlIgnore]
		[Description("Group Qualifier")]
		[Category("Application Object")]
		public APQualifier Qualifier
		{
			set { this.qualifier = value; }
			get { return this.qualifier; }
		}

		/// <summary>
		/// Qualifier Value.
		/// </summary>
		[XmlAttribute(AttributeName = "Qualifier")]
		[Description("Group Qualifier")]
		[Category("Application Object")]
		[Browsable(false)]
		public uint QualifierValue
		{
			// The qualifier is stored in XML as its byte value; only the low 8 bits of the uint
			// are kept, so 0x117 loads as 0x17.
			set { this.qualifier = new APQualifier((byte) value); }
			get { return (byte) this.qualifier; }
		}

		/// <summary>
		/// Range one.
		/// </summary>
		[XmlAttribute]
		[DefaultValue(typeof (uint), "0")]
		[Description("Group Range 1")]
		[Category("Application Object")]
		public uint Range1
		{
			set { this.range1 = value; }
			get { return this.range1; }
		}

		/// <summary>
		/// Range two.
		/// </summary>
		[XmlAttribute]
		[DefaultValue(typeof (uint), "0")]
		[Description("Group Range 2")]
		[Category("Application Object")]
		public uint Range2
		{
			set { this.range2 = value; }
			get { return this.range2; }
		}

		/// <summary>
		/// Variation value data.
		/// </summary>
		[Description("Group Value")]
		[Category("Application Object")]
		[Browsable(false)]
		public AseTypeDataCollection Value
		{
			set { this.valueVector = value; }
			get { return this.valueVector; }
		}

		/// <summary>
		/// Variation increment data.
		/// </summary>
		[Description("Group Increment")]
		[Category("Application Object")]
		[Browsable(false)]
		public AseTypeDataCollection Increment
		{
			set { this.incrementVector = value; }
			get { return this.incrementVector; }
		}

		/// <summary>
		/// Variation point index data.
		/// </summary>
		[Description("Group Variation Index Values")]
		[Category("Application Object")]
		[Browsable(false)]
		public LongCollection Index
		{
			set { this.indexVector = value; }
			get { return this.indexVector; }
		}

		/// <summary>
		/// A collection of point data structures.
		/// </summary>
		[Description("Group Object Point Data Values")]
		[Category("Application Object")]
		[DisplayName("Point Data")]
		public AsePointDataCollection PointDataVector
		{
			set { this.pointDataVector = value; }
			get { return this.pointDataVector; }
		}

		/// <summary>
		/// Check if the Value member has any contents.
		/// This property is used for configuration purposes.
		/// </summary>
		[Browsable(false)]
		[XmlIgnore]
		public bool ValueSpecified
		{
			// XmlSerializer reads a public bool named after a member plus Specified to decide
			// whether to write that member, so empty vectors are left out of the XML; a null
			// vector makes this throw.
			get { return (Value.Count > 0); }
		}

		/// <summary>
		/// Check if the Increment member has any contents.
		/// This property is used for configuration purposes.
		/// </summary>
		[XmlIgnore]
		[Browsable(false)]
		public bool IncrementSpecified
		{
			get { return (Increment.Count > 0); }
		}

		/// <summary>
		/// Check if the Index member has any contents.
		/// This property is used for configuration purposes.
		/// </summary>
		[XmlIgnore]
		[Browsable(false)]
		public bool IndexSpecified
		{
			get { return (Index.Count > 0); }
		}

		/// <summary>
		/// Check if the PointDataVector member has any contents.
		/// This property is used for configuration purposes.
		/// </summary>
		[XmlIgnore]
		[Browsable(false)]
		public bool PointDataVectorSpecified
		{
			get { return (PointDataVector.Count > 0); }
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Resizes index lists based on the RANGE1 field.
		/// </summary>
		public void ResizeIndex()
		{
			// Only index-prefixed qualifiers carry an index per object, so only they are kept in
			// step with Range1, the object count.
			switch (Qualifier.PrefixCode)
			{
				case ObjectPrefixCode.Index1:
				case ObjectPrefixCode.Index2:
				case ObjectPrefixCode.Index4:
					// Trims extra entries first, then pads with zeros; for Range1 = 3 an Index of
					// 5 entries keeps its first 3 and an Index of 1 gains two zeros.
					if (this.Index.Count > this.Range1)
						this.Index.RemoveRange((int) this.Range1, (int) (this.Index.Count - Range1));

					for (int i = this.Index.Count; i < this.Range1; i++)
					{
						this.Index.Add(0);
					}
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Resizes
		/// <see cref="PointDataVector">PointData</see>
		/// object list to the given count. This function will synchronize the
		/// point list numbers if enough exist already.
		/// </summary>
		public void ResizePointData(uint count)
		{
			// Index0 is also resized here, unlike in ResizeIndex, so point data tracks count for
			// every index-prefixed qualifier.
			switch (Qualifier.PrefixCode)
			{
				case ObjectPrefixCode.Index0:
				case ObjectPrefixCode.Index1:
				case ObjectPrefixCode.Index2:
				case ObjectPrefixCode.Index4:
					// Resize the list so it contains exactly count elements.
					if (this.PointDataVector.Count > count)
						this.PointDataVector.RemoveRange((int) count,
							(int) (this.PointDataVector.Count - count));

					// With an empty list the new points start from a default AseObjectId;
					// otherwise they continue from the last existing point.
					AseObjectId ao = new AseObjectId();
					if (PointDataVector.Count > 0)
					{
						ao = PointDataVector[PointDataVector.Count - 1].PointId;
					}

					for (int i = PointDataVector.Count; i < count; i++)
					{
						// Each new point takes the current number, which is then incremented, so
						// numbers run on from the last point, for example 7 gives 7, 8, 9; at
						// 2147483648 the number is no longer incremented and later points repeat
						// it.
						if (ao.PointId != 2147483648u)
						{
							PointDataVector.Add(new AsePointData((AseObjectId) ao.Clone(), ao.PointType, ao.PointId++));
						}
						else
						{
							PointDataVector.Add(new AsePointData((AseObjectId) ao.Clone(), ao.PointType, ao.PointId));
						}

						// The next point is based on the one just added, so each new entry follows
						// its predecessor.
						ao = PointDataVector[PointDataVector.Count - 1].PointId;
					}
					break;
				default:
					break;
			}
		}

		#endregion

		#region ICloneable Members

		/// <summary>
		/// Make a new copy of this instance.
		/// </summary>
		/// <returns>A new object identical to this one.</returns>
		public object Clone()
		{
			return new DnpAPObject(this);
		}

		#endregion
	}

	/// <summary>
	/// Binding List Extension. This object inherits from BindingList, and notifies the
	/// application to refresh the display whenever the list changes.
	/// </summary>
	[Serializable]
	public class DnpAPObjectCollection : BindingList<DnpAPObject>
	{
		#region Constructors

		/// <summary>
		/// Default constructor.
		/// </summary>
		public DnpAPObjectCollection()
		{
		}

		#endregion
	}

	/// <summary>
	/// ApplicationGroup Collection Object.
	/// </summary>
	[Serializable]
	public class DnpApplicationGroupCollection : ListCollection<DnpAPObject>, ICloneable
	{
		#region Constructors

		/// <summary>
		/// Inhertited.
		/// </summary>
		public DnpApplicationGroupCollection()
		{
		}

		/// <summary>
		/// Construct a new instance of this object based <i>obj</i>.
		/// </summary>
		/// <param name="obj">An object of this type to use as the basis for this object.</param>
		/// <exception cref="ArgumentNullException">Thrown if
		/// <paramref name="obj"/> is a null reference.</exception>
		protected DnpApplicationGroupCollection(DnpApplicationGroupCollection obj) : this()
		{
			if (obj == null)
				throw new ArgumentNullException("obj");

			// The base constructor already leaves the list empty; Clear keeps the copy holding
			// only obj's items.
			this.Clear();

			foreach (DnpAPObject value in obj)
			{
				// Each element is cloned so the new collection shares no DnpAPObject with the
				// source.
				Add((DnpAPObject) value.Clone());
			}
		}

		#endregion

		#region ICloneable Members

		/// <summary>
		/// Make a new copy of this object.
		/// </summary>
		/// <returns>A copy of this object.</returns>
		public object Clone()
		{
			return new DnpApplicationGroupCollection(this);
		}

		#endregion
	}
}
