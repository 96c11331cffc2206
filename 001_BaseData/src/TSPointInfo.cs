/*
 * Holds point settings: bit sizes per analog, pulse, digital and MCD input, simulation limits, two
 * hidden control limits and a default display format for each point kind, all serialized as XML
 * attributes. The property attributes set how VisualHint SmartPropertyGrid shows and labels each
 * value. The constructor sets the display formats to the same values their DefaultValue attributes
 * name. Clone copies every property through the protected copy constructor, and since all fields
 * are uint, int or enum values the copy shares no state with its source.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;
using VisualHint.SmartPropertyGrid;

namespace BaseData
{
    [XmlType(TypeName="TSPointInfo"), Serializable]
    public class TSPointInfo : ICloneable
    {
        /// <summary>
        /// Bit counts are plain uints with no range check; left unset they are 0.
        /// </summary>
        private uint perAnalogInput;
        [Description("Analog Input Point Size (in bits)."), Category("Point Size"), DisplayName("Bits per Analog"), XmlAttribute]
        public uint PerAnalogInput
        {
            get { return this.perAnalogInput; }
            set { this.perAnalogInput = value; }
        }

        private uint perPulseInput;
        [Description("Pulse Input Point Size (in bits)."), Category("Point Size"), DisplayName("Bits per Pulse"), XmlAttribute]
        public uint PerPulseInput
        {
            get { return this.perPulseInput; }
            set { this.perPulseInput = value; }
        }

        private uint perDigitalInput;
        [Description("Digital Input Point Size (in bits)."), Category("Point Size"),  DisplayName("Bits per Digital"), XmlAttribute]
        public uint PerDigitalInput
        {
            get { return this.perDigitalInput; }
            set { this.perDigitalInput = value; }
        }
	
        private uint perMcdInput;
        [Description("MCD Input Point Size (in bits)."), Category("Point Size"), DisplayName("Bits per MCD"), XmlAttribute]
        public uint PerMcdInput
        {
            get { return this.perMcdInput; }
            set { this.perMcdInput = value; }
        }

        /// <summary>
        /// Stored as given; nothing in this class applies it to a count.
        /// </summary>
        private uint pulseWrap;
        [Description("Enter the pulse wrap value (RTU Simulation)."), Category("RTU Sim Limits"),  DisplayName("Pulse Wrap Value"), XmlAttribute]
        public uint PulseWrap
        {
            get { return this.pulseWrap; }
            set { this.pulseWrap = value; }
        }

        /// <summary>
        /// Neither limit setter looks at the other, so keeping AnalogLow at or below AnalogHigh is
        /// up to the code that sets them.
        /// </summary>
        private int analogHigh;
        [Description("Enter the analog high value (RTU Simulation)."), Category("RTU Sim Limits"), DisplayName("Analog High Limit"), XmlAttribute]
        public int AnalogHigh
        {
            get { return this.analogHigh; }
            set { this.analogHigh = value; }
        }

        private int analogLow;
        [Description("Enter the analog low value (RTU Simulation)."), Category("RTU Sim Limits"), DisplayName("Analog Low Limit"), XmlAttribute]
        public int AnalogLow
        {
            get { return this.analogLow; }
            set { this.analogLow = value; }
        }

        /// <summary>
        /// Not user configurable.
        /// </summary>
        private int controlHigh;
        /// <summary>
        /// Browsable(false) hides the value from the grid while XmlAttribute still writes it;
        /// DefaultValue(0) matches the field's default, so XmlSerializer omits it while it stays 0.
        /// </summary>
        [Browsable(false), DefaultValue(0), XmlAttribute]
        public int ControlHigh
        {
            get { return this.controlHigh; }
            set { this.controlHigh = value; }
        }
	
        /// <summary>
        /// Not user configurable.
        /// </summary>
        private int controlLow;
        [Browsable(false), DefaultValue(0), XmlAttribute]
        public int ControlLow
        {
            get { return this.controlLow; }
            set { this.controlLow = value; }
        }	

        private DisplayFormat displayDefaultDigital;
        /// <summary>
        /// Pairs each DisplayFormat member with a label or null; eight get labels here: Decimal,
        /// Octal, Hex, ASCII, the two bits-per-point formats, Binary and Positive. XmlSerializer
        /// leaves out an attribute whose value equals DefaultValue, so on reading a missing
        /// attribute falls back to what the constructor set; that is why the Binary named here
        /// matches the constructor's Binary, and if the two differed a round trip would change the
        /// value.
        /// </summary>
        [PropertyValueDisplayedAs(true,
            DisplayFormat.Default, null,
            DisplayFormat.Decimal, "Decimal",
            DisplayFormat.Octal, "Octal",
            DisplayFormat.Hex, "Hex",
            DisplayFormat.Ascii, "ASCII",
            DisplayFormat.Percent, null,
            DisplayFormat.Bcd, null,
            DisplayFormat.Digital, null,
            DisplayFormat.Dig1, "One Bit per Point",
            DisplayFormat.Dig2, "Two Bits per Point",
            DisplayFormat.NotUsed, null,
            DisplayFormat.Binary, "Binary",
            DisplayFormat.None, null,
            DisplayFormat.Tenths, null,
            DisplayFormat.Positive, "Positive",
            DisplayFormat.VoltsMA, null,
            DisplayFormat.Float, null
            ), DefaultValue(typeof(DisplayFormat), "Binary"),
        Category("Default Display Formats"), DisplayName("Digital Display Format"),
        Description("Select digital point default display format.."), XmlAttribute]
        public DisplayFormat DisplayDefaultDigital
        {
            get { return this.displayDefaultDigital; }
            set { this.displayDefaultDigital = value; }
        }

        private DisplayFormat displayDefaultAnalog;
        /// <summary>
        /// Nine members are labeled here, the widest set: Percent, Volts per MA and Float on top of
        /// Decimal, Octal, Hex, ASCII, Binary and Positive; the Decimal default again matches the
        /// constructor.
        /// </summary>
        [PropertyValueDisplayedAs(true,
            DisplayFormat.Default, null,
            DisplayFormat.Decimal, "Decimal",
            DisplayFormat.Octal, "Octal",
            DisplayFormat.Hex, "Hex",
            DisplayFormat.Ascii, "ASCII",
            DisplayFormat.Percent, "Percent",
            DisplayFormat.Bcd, null,
            DisplayFormat.Digital, null,
            DisplayFormat.Dig1, null,
            DisplayFormat.Dig2, null,
            DisplayFormat.NotUsed, null,
            DisplayFormat.Binary, "Binary",
            DisplayFormat.None, null,
            DisplayFormat.Tenths, null,
            DisplayFormat.Positive, "Positive",
            DisplayFormat.VoltsMA, "Volts per MA",
            DisplayFormat.Float, "Float"
            ), DefaultValue(typeof(DisplayFormat), "Decimal"),
            Description("Select analog point default display format."),
            Category("Default Display Formats"), DisplayName("Analog Display Format"), XmlAttribute]
        public DisplayFormat DisplayDefaultAnalog
        {
            get { return this.displayDefaultAnalog; }
            set { this.displayDefaultAnalog = value; }
        }

        private DisplayFormat displayDefaultPulse;
        /// <summary>
        /// Same labels as the analog list without Volts per MA, eight in all; the Positive default
        /// matches the constructor.
        /// </summary>
        [PropertyValueDisplayedAs(true,
            DisplayFormat.Default, null,
            DisplayFormat.Decimal, "Decimal",
            DisplayFormat.Octal, "Octal",
            DisplayFormat.Hex, "Hex",
            DisplayFormat.Ascii, "ASCII",
            DisplayFormat.Percent, "Percent",
            DisplayFormat.Bcd, null,
            DisplayFormat.Digital, null,
            DisplayFormat.Dig1, null,
            DisplayFormat.Dig2, null,
            DisplayFormat.NotUsed, null,
            DisplayFormat.Binary, "Binary",
            DisplayFormat.None, null,
            DisplayFormat.Tenths, null,
            DisplayFormat.Positive, "Positive",
            DisplayFormat.VoltsMA, null,
            DisplayFormat.Float, "Float"
            ), DefaultValue(typeof(DisplayFormat), "Positive"),
            Description("Select pulse point default display format."),
            Category("Default Display Formats"), DisplayName("Pulse Display Format"), XmlAttribute]
        public DisplayFormat DisplayDefaultPulse
        {
            get { return this.displayDefaultPulse; }
            set { this.displayDefaultPulse = value; }
        }

        private DisplayFormat displayDefaultMcd;
        /// <summary>
        /// Six labels: Decimal, Octal, Hex, ASCII, Binary and Positive; the Binary default matches
        /// the constructor.
        /// </summary>
        [PropertyValueDisplayedAs(true,
            DisplayFormat.Default, null,
            DisplayFormat.Decimal, "Decimal",
            DisplayFormat.Octal, "Octal",
            DisplayFormat.Hex, "Hex",
            DisplayFormat.Ascii, "ASCII",
            DisplayFormat.Percent, null,
            DisplayFormat.Bcd, null,
            DisplayFormat.Digital, null,
            DisplayFormat.Dig1, null,
            DisplayFormat.Dig2, null,
            DisplayFormat.NotUsed, null,
            DisplayFormat.Binary, "Binary",
            DisplayFormat.None, null,
            DisplayFormat.Tenths, null,
            DisplayFormat.Positive, "Positive",
            DisplayFormat.VoltsMA, null,
            DisplayFormat.Float, null
            ), DefaultValue(typeof(DisplayFormat), "Binary"),
            Description("Select MCD point default display format."),
            Category("Default Display Formats"), DisplayName("MCD Display Format"), XmlAttribute]
        public DisplayFormat DisplayDefaultMcd
        {
            get { return this.displayDefaultMcd; }
            set { this.displayDefaultMcd = value; }
        }

        private DisplayFormat displayDefaultId;
        /// <summary>
        /// Only four labels, Decimal, Octal, Hex and Positive, so ASCII and Binary are among the
        /// members paired with null here; the default is Positive.
        /// </summary>
        [PropertyValueDisplayedAs(true,
            DisplayFormat.Default, null,
            DisplayFormat.Decimal, "Decimal",
            DisplayFormat.Octal, "Octal",
            DisplayFormat.Hex, "Hex",
            DisplayFormat.Ascii, null,
            DisplayFormat.Percent, null,
            DisplayFormat.Bcd, null,
            DisplayFormat.Digital, null,
            DisplayFormat.Dig1, null,
            DisplayFormat.Dig2, null,
            DisplayFormat.NotUsed, null,
            DisplayFormat.Binary, null,
            DisplayFormat.None, null,
            DisplayFormat.Tenths, null,
            DisplayFormat.Positive, "Positive",
            DisplayFormat.VoltsMA, null,
            DisplayFormat.Float, null
            ), DefaultValue(typeof(DisplayFormat), "Positive"),
            Description("Select point Id default display format."),
            Category("Default Display Formats"), DisplayName("Point Id Display Format"), XmlAttribute]
        public DisplayFormat DisplayDefaultId
        {
            get { return this.displayDefaultId; }
            set { this.displayDefaultId = value; }
        }

        /// <summary>
        /// These five assignments stay equal to the DefaultValue attributes above: XmlSerializer
        /// uses the attribute to skip writing a value, and this constructor supplies that value
        /// again when reading.
        /// </summary>
        public TSPointInfo()
        {
            this.DisplayDefaultDigital = DisplayFormat.Binary;
            this.DisplayDefaultAnalog = DisplayFormat.Decimal;
            this.DisplayDefaultPulse = DisplayFormat.Positive;
            this.DisplayDefaultMcd = DisplayFormat.Binary;
            this.DisplayDefaultId = DisplayFormat.Positive;
        }

        /// <summary>
        /// Protected, so outside code copies through Clone. Each of the fourteen properties is
        /// copied one by one, so a property added to the class is lost on Clone unless it is copied
        /// here too. A null source throws ArgumentNullException.
        /// </summary>
        protected TSPointInfo(TSPointInfo obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }
            this.PerAnalogInput = obj.PerAnalogInput;
            this.PerPulseInput = obj.PerPulseInput;
            this.PerDigitalInput = obj.PerDigitalInput;
            this.PerMcdInput = obj.PerMcdInput;
            this.PulseWrap = obj.PulseWrap;
            this.AnalogHigh = obj.AnalogHigh;
            this.AnalogLow = obj.AnalogLow;
            this.ControlHigh = obj.ControlHigh;
            this.ControlLow = obj.ControlLow;
            this.DisplayDefaultDigital = obj.DisplayDefaultDigital;
            this.DisplayDefaultAnalog = obj.DisplayDefaultAnalog;
            this.DisplayDefaultPulse = obj.DisplayDefaultPulse;
            this.DisplayDefaultMcd = obj.DisplayDefaultMcd;
            this.DisplayDefaultId = obj.DisplayDefaultId;
        }


        #region ICloneable Members

        /// <summary>
        /// Always builds a TSPointInfo through this class's copy constructor, so Clone on a derived
        /// instance returns a plain TSPointInfo unless the derived type supplies its own.
        /// </summary>
        public object Clone()
        {
            return new TSPointInfo(this);
        }

        #endregion
    }
}
