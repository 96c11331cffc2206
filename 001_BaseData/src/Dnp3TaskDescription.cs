using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using BaseData.Dnp;

namespace BaseData
{
    /// <summary>
    /// Provides a description of an outstation request task.
    /// </summary>
    /// <remarks>
    /// Class implements the <see cref="ICloneable"/> interface.
    /// </remarks>
    [Serializable()]
    public class Dnp3TaskDescription : TSProtocolTaskDescription, ICloneable
    {
        /// <summary>
        /// Instance of the Iec101.DLFunction type.
        /// </summary>
        private BaseData.Iec101.DLFunction dataLinkFunction;

        /// <summary>
        /// Instance of the Dnp.APFunction class.
        /// </summary>
        private APFunction applicationFunction;

        /// <summary>
        /// Determines if the Dnp application needs confirmation.
        /// </summary>
        private bool applicationConfirm;

        /// <summary>
        /// Instance of the DnpApplicationGroupCollection class.
        /// </summary>
        private DnpApplicationGroupCollection applicationGroups;

        /// <summary>
        /// Property bound to the data entry for the Dln task function.
        /// </summary>
        [Description("Datalink function.")]
        [XmlAttribute]
        [DisplayName("Datalink Function")]
        public BaseData.Iec101.DLFunction DataLinkFunction
        {
            get { return dataLinkFunction; }
            set { dataLinkFunction = value; }
        }

        /// <summary>
        /// Property bound to the data entry for the Dnp application task function.
        /// </summary>
        [XmlAttribute]
        [DisplayName("Application Function")]
        [Description("Application Function.")]
        [DefaultValue(typeof(APFunction), "None")]
        public APFunction ApplicationFunction
        {
            get { return applicationFunction; }
            set { applicationFunction = value; }
        }

        /// <summary>
        /// Property bound to the data entry for the application confirm.
        /// </summary>
        [XmlAttribute]
        [Description("Application Confirm.")]
        [DefaultValue(typeof(bool), "false")]
        [DisplayName("Application Confirm")]
        public bool ApplicationConfirm
        {
            get { return applicationConfirm; }
            set { applicationConfirm = value; }
        }

        /// <summary>
        /// Property bound to the data entry for the Dnp application groups.
        /// </summary>
        [Description("Application Groups.")]
        [DisplayName("Application Groups")]
        [XmlElement(ElementName = "APObject")]
        public DnpApplicationGroupCollection ApplicationGroups
        {
            get { return applicationGroups; }
            set { applicationGroups = value; }
        }

        /// <summary>
        /// Default constructor to create a new instance. Properties are set to defaults.
        /// </summary>
        public Dnp3TaskDescription()
            : base()
        {
            // APFunction.None matches the DefaultValue attribute, so designers treat a new task as
            // unchanged.
            ApplicationFunction = APFunction.None;
            // The groups start as an empty collection so Add and Clone in the other constructors
            // do not hit null.
            applicationGroups = new DnpApplicationGroupCollection();
        }

        /// <summary>
        /// Constructor to create a new instance.
        /// </summary>
        /// <param name="name">The name of the Dnp DataLink task.</param>
        /// <param name="dataLinkFunction">The <see cref="BaseData.Iec101.DLFunction"/> value.</param>
        public Dnp3TaskDescription(string name, BaseData.Iec101.DLFunction dataLinkFunction)
            : this()
        {
            Name = name;
            DataLinkFunction = dataLinkFunction;
        }

        /// <summary>
        /// Constructor to create a new instance.
        /// </summary>
        /// <param name="name">The name of the Dnp DataLink task.</param>
        /// <param name="applicationFunction">The <see cref="Dnp.APFunction"/> value.</param>
        public Dnp3TaskDescription(string name, APFunction applicationFunction)
            : this()
        {
            Name = name;
            ApplicationFunction = applicationFunction;
        }

        /// <summary>
        /// Constructor to create a new instance.
        /// </summary>
        /// <param name="name">The name of the Dnp DataLink task.</param>
        /// <param name="applicationFunction">The <see cref="Dnp.APFunction"/> value.</param>
        /// <param name="applicationConfirm">The confirmation value of true or false.</param>
        public Dnp3TaskDescription(string name, APFunction applicationFunction,
            bool applicationConfirm)
            : this(name, applicationFunction)
        {
            ApplicationConfirm = applicationConfirm;
        }

        /// <summary>
        /// Constructor to create a new instance.
        /// </summary>
        /// <param name="name">The name of the Dnp task.</param>
        /// <param name="applicationFunction">The <see cref="Dnp.APFunction"/> value.</param>
        /// <param name="applicationConfirm">The confirmation value of true or false.</param>
        /// <param name="applicationObject">A <see cref="DnpAPObject"/> instance.</param>
        public Dnp3TaskDescription(string name, APFunction applicationFunction,
            bool applicationConfirm, DnpAPObject applicationObject)
            : this(name, applicationFunction, applicationConfirm)
        {
            applicationGroups.Add(applicationObject);
        }

        /// <summary>
        /// Constructor to create a new instance.
        /// </summary>
        /// <param name="name">The name of the Dnp task.</param>
        /// <param name="applicationFunction">The <see cref="Dnp.APFunction"/> value.</param>
        /// <param name="applicationConfirm">The confirmation value true or false.</param>
        /// <param name="applicationGroups">A <see cref="DnpApplicationGroupCollection"/> instance collection.</param>
        public Dnp3TaskDescription(string name, APFunction applicationFunction,
            bool applicationConfirm, DnpApplicationGroupCollection applicationGroups)
            : this(name, applicationFunction, applicationConfirm)
        {
            // The caller's collection is stored by reference, not copied, and a null here makes a
            // later Clone of this task throw.
            this.applicationGroups = applicationGroups;
        }

        /// <summary>
        /// Deep copy constructor.
        /// </summary>
        /// <param name="obj">The source object.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="obj"/> argument is a null reference.
        /// </exception>
        protected Dnp3TaskDescription(Dnp3TaskDescription obj)
            : base(obj)
        {
            // Null checking is left to the base copy constructor; a null obj reaching this line
            // throws NullReferenceException rather than ArgumentNullException.
            DataLinkFunction = obj.DataLinkFunction;
            ApplicationFunction = obj.ApplicationFunction;
            ApplicationConfirm = obj.ApplicationConfirm;
            // The groups are cloned so the copy can change them without touching the source.
            applicationGroups = (DnpApplicationGroupCollection)obj.ApplicationGroups.Clone();
        }

        #region ICloneable Members
        /// <summary>
        /// Creates a copy of this instance.
        /// </summary>
        /// <returns>An object that is a copy of this instance.</returns>
        public override object Clone()
        {
            return new Dnp3TaskDescription(this);
        }
        #endregion
    }

    /// <summary>
    /// Names and text for one binary point at Index; NameState0 and NameState1 label the 0 and 1
    /// states.
    /// </summary>
    public class ConfigBinary
    {
        public int Index { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string NameState0 { get; set; }
        public string NameState1 { get; set; }

        public ConfigBinary(int index, string name, string description, string nameState0, string nameState1)
        {
            Index = index;
            Name = name;
            Description = description;
            NameState0 = nameState0;
            NameState1 = nameState1;
        }
    }

    /// <summary>
    /// Like ConfigBinary, but with four state names for a point with states 0 to 3.
    /// </summary>
    public class ConfigDouble
    {
        public int Index { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string NameState0 { get; set; }
        public string NameState1 { get; set; }
        public string NameState2 { get; set; }
        public string NameState3 { get; set; }

        public ConfigDouble(int index, string name, string description, string nameState0, string nameState1, string nameState2, string nameState3)
        {
            Index = index;
            Name = name;
            Description = description;
            NameState0 = nameState0;
            NameState1 = nameState1;
            NameState2 = nameState2;
            NameState3 = nameState3;
        }
    }

    public class ConfigCounter
    {
        public int Index { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Nullable, so null can stand apart from an explicit false.
        /// </summary>
        public bool? FrozenCounterExists { get; set;}

        public ConfigCounter(int index, string name, string description, bool? frozenCounterExists)
        {
            Index = index;
            Name = name;
            Description = description;
            FrozenCounterExists = frozenCounterExists;
        }
    }

    public class ConfigAnalog
    {
        public int Index { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Both scale values are nullable, so null stays apart from 0.
        /// </summary>
        public double? ScaleFactor { get; set; }
        public double? ScaleOffset { get; set; }
        public string Units { get; set; }

        public ConfigAnalog(int index, string name, string description,
            double? scaleFactor, double? scaleOffset, string units)
        {
            Index = index;
            Name = name;
            Description = description;
            ScaleOffset = scaleOffset;
            ScaleFactor = scaleFactor;
            Units = units;
        }
    }

    /// <summary>
    /// Class that represents a device attribute variation supported by the outstation.
    /// </summary>
    /// <remarks>
    /// Class implements the .NET <see cref="ICloneable"/> interface.
    /// </remarks>
    [TypeConverter(typeof(ClassTypeConverter<DeviceAttributeVariation>))]
    [Description("Attribute variation numbers supported by the outstation.")]
    public class DeviceAttributeVariation : ICloneable
    {
        /// <summary>
        /// Property bound to the data entry for the device attribute variation.
        /// </summary>
        [Description("Enter device attribute variation supported.")]
        [DisplayName("Variation")]
        public APObj0Var Variation { get; set; }

        /// <summary>
        /// Property bound to the data entry for the device attribute variation writable parameter.
        /// </summary>
        [Description("Enter device attribute variation writable property.")]
        [DisplayName("Writable")]
        public bool Writable { get; set; }

        /// <summary>
        /// Default constructor that initiialises to default properties.
        /// </summary>
        public DeviceAttributeVariation()
        {
            // Any is the variation used when none is chosen, and the attribute is read-only by
            // default.
            Variation = APObj0Var.Any;
            Writable = false;
        }

        /// <summary>
        /// Constructor to create a new instance of the device attribute variation class instance.
        /// </summary>
        /// <param name="var">The <see cref="APObj0Var"/> type for the device attribute variation.</param>
        /// <param name="writable">The writable property.</param>
        public DeviceAttributeVariation(APObj0Var var, bool writable)
            : this()
        {
            Variation = var;
            Writable = writable;
        }

        /// <summary>
        /// Deep copy constructor.
        /// </summary>
        /// <param name="obj">The source object.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="obj"/> argument is a null reference.
        /// </exception>
        protected DeviceAttributeVariation(DeviceAttributeVariation obj)
            : this()
        {
            if (obj == null)
                throw new ArgumentNullException("obj");

            Variation = obj.Variation;
            Writable = obj.Writable;
        }

        #region ICloneable Members
        /// <summary>
        /// Creates a copy of this instance.
        /// </summary>
        /// <returns>An object that is a copy of this instance.</returns>
        public object Clone()
        {
            return new DeviceAttributeVariation(this);
        }
        #endregion
    }

    /// <summary>
    /// Class that represents a collection of 
    /// <see cref="DeviceAttributeVariation"/> instances supported by the outstation.
    /// </summary>
    [Description("List of all the device attribute variation numbers supported by the outstation at a specified index.")]
    public class DeviceAttributeVariationCollection : ListCollection<DeviceAttributeVariation>
    {
        /// <summary>
        /// Default constructor that initiialises to default properties.
        /// </summary>
        public DeviceAttributeVariationCollection()
            : base(new List<DeviceAttributeVariation>())
        {
        }

        /// <summary>
        /// Constructor that initiialises the collection from pairs of variation and writable bytes 
        /// held in the <see cref="ByteVector"/> instance passed to it.
        /// </summary>
        /// <param name="vector">The <see cref="ByteVector"/> instance reference.</param>
        public DeviceAttributeVariationCollection(ByteVector vector)
            : this()
        {
            // The vector holds pairs of a variation byte and a writable byte, so its length must
            // be even; for example, 4 bytes give 2 entries.
            if (vector == null)
                throw new ArgumentNullException("vector");

            if (vector.Items.Count % 2 != 0)
                throw new ArgumentOutOfRangeException("vector", "Argument must be even");

            for (int i = 0; i < vector.Items.Count; i += 2)
                Add(new DeviceAttributeVariation((APObj0Var)vector.Items[i], (vector.Items[i + 1] != 0)));
        }

        /// <summary>
        /// Performs implicit conversion of the <see cref="DeviceAttributeVariationCollection"/>
        /// type to the <see cref="ByteVector"/> type.
        /// </summary>
        /// <param name="value">The <see cref="DeviceAttributeVariationCollection"/> instance to be cloned.</param>
        /// <returns>The cloned <see cref="ByteVector"/> instance.</returns>
        public static implicit operator ByteVector(DeviceAttributeVariationCollection value)
        {
            var result = new ByteVector();
            // A null collection throws a NullReferenceException here, unlike the binding list
            // conversions, which return an empty result.
            foreach (var item in value)
            {
                // Each entry writes the variation as one byte, so only values 0 to 255 round-trip
                // through the byte-vector constructor.
                result.Items.Add((byte)item.Variation);
                result.Items.Add((byte)(item.Writable ? 1 : 0));
            }
            return result;
        }

        /// <summary>
        /// Performs implicit cast of the specified value to be from <see cref="DeviceAttributeVariationCollection"/>
        /// type to the <see cref="ByteVector"/> type.
        /// </summary>
        /// <param name="value">The <see cref="DeviceAttributeVariationCollection"/> instance to be cloned.</param>
        /// <returns>The cloned <see cref="ByteVector"/> instance.</returns>
        public static ByteVector ToByteVector(DeviceAttributeVariationCollection value)
        {
            // Named wrapper for the implicit conversion, for callers that cannot use operators.
            return (ByteVector)value;
        }
    }
}
