using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace BaseData
{
    /// <summary>
    /// Exchange base class
    /// </summary>
    [Serializable, XmlType(TypeName = "Exchange"),
    XmlInclude(typeof(ExchangeDnp)), XmlInclude(typeof(ExchangeIec)),
    DefaultProperty("Name")]
    public class TSExchange : ICloneable
    {
        /// <summary>
        /// Default exchange frequency in milliseconds
        /// </summary>
        private static uint DefaultFrequency = 2000;

        /// <summary>
        /// Exchange name
        /// </summary>
        private string name;
        /// <summary>
        /// Exchange frequency in milliseconds
        /// </summary>
        private uint frequency;
        /// <summary>
        /// Exchange control flags
        /// </summary>
        private ExchangeControls flag;
        /// <summary>
        /// Exchange icon
        /// </summary>
        private ExchangeIcon icon;
        /// <summary>
        /// Exchange elements
        /// </summary>
        private TSExchangeElementCollection items;
        /// <summary>
        /// Exchange values
        /// </summary>
        private LongCollection values;
        /// <summary>
        /// Analyze required
        /// </summary>
        private bool analyzeRequired;
        /// <summary>
        /// Display flag
        /// </summary>
        private bool displayFlag;
        /// <summary>
        /// Event flag
        /// </summary>
        private bool eventFlag;
        /// <summary>
        /// Transmit flag
        /// </summary>
        private bool masterSim;
        /// <summary>
        /// Master simulation scheduled
        /// </summary>
        private bool masterSimulationScheduled;
        /// <summary>
        /// RTU simulation
        /// </summary>
        private bool rtuSimulation;
        /// <summary>
        /// Master counter
        /// </summary>
        private uint masterCounter;
        /// <summary>
        /// Send delay
        /// </summary>
        private uint sendDelay;
        /// <summary>
        /// Match position
        /// </summary>
        private uint matchPos;

        /// <summary>
        /// Exchange name
        /// </summary>
        [XmlAttribute, Description("Exchange name.")]
        public string Name
        {
            // Name is never null after the default constructor. The copy constructor and the
            // parameterised constructor can set it to null.
            get
            {
                return name;
            }

            set
            {
                name = value;
            }
        }

        /// <summary>
        /// Exchange frequency in milliseconds
        /// </summary>
        [XmlAttribute, Browsable(false), DefaultValue(typeof(uint), "2000"),
        Description("Exchange frequency in milliseconds. This is the rate that the exchange will be transmitted")]
        public uint Frequency
        {
            get
            {
                return frequency;
            }

            set
            {
                frequency = value;
            }
        }

        /// <summary>
        /// Exchange frequency in seconds
        /// </summary>
        [XmlIgnore, DisplayName("Frequency"), DefaultValue(typeof(double), "2.0"),
        Description("Exchange frequency in seconds. This is the rate that the exchange will be transmitted")]
        public double Freq
        {
            get
            {
                // Frequency in seconds is a view over the millisecond field. For example, 2000 ms
                // reads as 2.0 s.
                return frequency / 1000d;
            }

            set
            {
                // The cast truncates. For example, 0.0015 s becomes 1 ms, and a negative or
                // out-of-range value does not give a meaningful number of milliseconds.
                frequency = (uint)(value * 1000d);
            }
        }

        /// <summary>
        /// Exchange control flags
        /// </summary>
        [XmlAttribute(AttributeName = "Flag"), Browsable(false),
        DefaultValue(typeof(ExchangeControls), "0")]
        public ExchangeControls Control
        {
            get
            {
                return flag;
            }

            set
            {
                flag = value;
            }
        }

        /// <summary>
        /// Exchange icon
        /// </summary>
        [XmlAttribute, DefaultValue(typeof(ExchangeIcon), "0"),
        Description("Exchange icon.")]
        public ExchangeIcon Icon
        {
            get
            {
                return icon;
            }

            set
            {
                icon = value;
            }
        }

        /// <summary>
        /// Exchange values
        /// </summary>
        [Browsable(false), Category("Exchange Values"),
        Description("Exchange values.")]
        public LongCollection Values
        {
            get
            {
                // Get-only. XmlSerializer fills the collection that the constructor created.
                return values;
            }
        }

        /// <summary>
        /// Exchange element items
        /// </summary>
        [Browsable(false), Category("Exchange Element Items"),
        Description("Exchange element item collection.")]
        public TSExchangeElementCollection Items
        {
            get
            {
                return items;
            }
        }

        /// <summary>
        /// Analyze required
        /// </summary>
        [XmlIgnore, Browsable(false)]
        public bool AnalyzeRequired
        {
            get
            {
                return analyzeRequired;
            }

            set
            {
                analyzeRequired = value;
            }
        }

        /// <summary>
        /// Display flag
        /// </summary>
        [XmlAttribute, ExchangeGui("Display"), Category("Flags"),
        DefaultValue(typeof(bool), "true"), Description("Exchange display flag.")]
        public bool Display
        {
            get
            {
                return displayFlag;
            }

            set
            {
                displayFlag = value;
            }
        }

        /// <summary>
        /// Transmit flag
        /// </summary>
        [XmlAttribute, ExchangeGui("Transmit"), Category("Flags"),
        DefaultValue(typeof(bool), "false"), Description("Exchange transmit flag.")]
        public bool Transmit
        {
            get
            {
                // Transmit is stored in the field named masterSim. Renaming the field does not
                // affect the XML, because the attribute name comes from the property.
                return masterSim;
            }

            set
            {
                masterSim = value;
            }
        }

        /// <summary>
        /// Event flag
        /// </summary>
        [XmlAttribute, ExchangeGui("Event"), Category("Flags"),
        DefaultValue(typeof(bool), "false"), Description("Exchange event flag.")]
        public bool Event
        {
            get
            {
                return eventFlag;
            }

            set
            {
                eventFlag = value;
            }
        }

        /// <summary>
        /// Master simulation scheduled
        /// </summary>
        [XmlIgnore, Browsable(false)]
        public bool MasterSimulationScheduled
        {
            get
            {
                return masterSimulationScheduled;
            }

            set
            {
                masterSimulationScheduled = value;
            }
        }

        /// <summary>
        /// RTU simulation
        /// </summary>
        [XmlIgnore, Browsable(false)]
        public bool RtuSimulation
        {
            get
            {
                return rtuSimulation;
            }

            set
            {
                rtuSimulation = value;
            }
        }

        /// <summary>
        /// Master counter
        /// </summary>
        [XmlIgnore, Browsable(false)]
        public uint MasterCounter
        {
            get
            {
                return masterCounter;
            }

            set
            {
                masterCounter = value;
            }
        }

        /// <summary>
        /// Send delay
        /// </summary>
        [XmlIgnore, Browsable(false)]
        public uint SendDelay
        {
            get
            {
                return sendDelay;
            }

            set
            {
                sendDelay = value;
            }
        }

        /// <summary>
        /// Match position
        /// </summary>
        [XmlIgnore, Browsable(false)]
        public uint MatchPosition
        {
            get
            {
                return matchPos;
            }

            set
            {
                matchPos = value;
            }
        }

        /// <summary>
        /// TSExchange constructor
        /// </summary>
        public TSExchange()
        {
            // Display defaults to true, which matches its DefaultValue. Event and Transmit keep
            // their false defaults.
            Name = string.Empty;
            Control = ExchangeControls.None;
            Icon = ExchangeIcon.Default;
            values = new LongCollection();
            Frequency = DefaultFrequency;
            items = new TSExchangeElementCollection();
            AnalyzeRequired = true;
            Display = true;
        }

        /// <summary>
        /// TSExchange constructor
        /// </summary>
        /// <param name="name">Exchange name</param>
        /// <param name="control">Exchange control flags</param>
        /// <param name="icon">Exchange icon</param>
        /// <param name="valueSize">Number of values</param>
        /// <param name="elements">Element sequence</param>
        public TSExchange(string name, ExchangeControls control, ExchangeIcon icon, int valueSize,
            ListCollection<TSExchangeElementCollection> elements)
            : this()
        {
            Name = name;
            Control = control;
            Icon = icon;
            // Each preallocated value starts as int.MinValue, the placeholder this class and
            // ExchangeIec use for an empty value.
            for (int i = 0; i < valueSize; i++)
            {
                Values.Add(int.MinValue);
            }
            SetElementSequence(elements);
        }

        /// <summary>
        /// Initializing TSExchange with another TSExchange
        /// </summary>
        /// <param name="obj">TSExchange object</param>
        protected TSExchange(TSExchange obj)
        {
            // The copy constructor does not chain to this(). It assigns every field itself, and
            // any new field must be added here as well or clones will lose it.
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }
            Name = obj.Name;
            Control = obj.Control;
            Icon = obj.Icon;
            Frequency = obj.Frequency;
            // Values and Items are deep-copied so the clone can be edited on its own.
            values = (LongCollection)obj.Values.Clone();
            items = new TSExchangeElementCollection();
            foreach (TSExchangeElement element in obj.Items)
            {
                items.Add((TSExchangeElement)element.Clone());
            }
            AnalyzeRequired = obj.AnalyzeRequired;
            Display = obj.Display;
            Event = obj.Event;
            Transmit = obj.Transmit;
            MasterSimulationScheduled = obj.MasterSimulationScheduled;
            RtuSimulation = obj.RtuSimulation;
            MasterCounter = obj.MasterCounter;
            SendDelay = obj.SendDelay;
            MatchPosition = obj.MatchPosition;
        }

        /// <summary>
        /// Check whether a component is referenced by the exchange.
        /// </summary>
        /// <param name="componentIndex">Component index</param>
        /// <returns>True if referenced</returns>
        public bool IsComponentReferenced(int componentIndex)
        {
            foreach (TSExchangeElement element in Items)
            {
                // A link element is searched recursively through its linked exchange, and it is
                // skipped when that exchange is null. A cycle of links would recurse without end.
                if (element.ExchangeElementType == ExchangeElementType.Link)
                {
                    if (element.LinkExchange != null && element.LinkExchange.IsComponentReferenced(componentIndex))
                    {
                        return true;
                    }
                }
                else if (element.IsComponentReferenced(componentIndex))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Check whether a value belongs to a component.
        /// </summary>
        /// <param name="valueIndex">Value index</param>
        /// <param name="componentIndex">Component index</param>
        /// <returns>True if the value belongs to the component</returns>
        public bool IsComponentValue(int valueIndex, int componentIndex)
        {
            // Index 0 never belongs to a component, so the check stops before the elements are
            // searched.
            if (valueIndex == 0)
            {
                return false;
            }
            foreach (TSExchangeElement element in Items)
            {
                if (element.ExchangeElementType == ExchangeElementType.Link)
                {
                    if (element.LinkExchange != null && element.LinkExchange.IsComponentValue(valueIndex, componentIndex))
                    {
                        return true;
                    }
                }
                else if (element.IsComponentValue(valueIndex, componentIndex))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Check whether a point belongs to a component.
        /// </summary>
        /// <param name="pointIndex">Point index</param>
        /// <param name="componentIndex">Component index</param>
        /// <returns>True if the point belongs to the component</returns>
        public bool IsComponentPoint(int pointIndex, int componentIndex)
        {
            // As with values, point index 0 never belongs to a component.
            if (pointIndex == 0)
            {
                return false;
            }
            foreach (TSExchangeElement element in Items)
            {
                if (element.ExchangeElementType == ExchangeElementType.Link)
                {
                    if (element.LinkExchange != null && element.LinkExchange.IsComponentPoint(pointIndex, componentIndex))
                    {
                        return true;
                    }
                }
                else if (element.IsComponentPoint(pointIndex, componentIndex))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Split the element items into sequences of equal direction.
        /// </summary>
        /// <returns>Element sequences</returns>
        public ListCollection<TSExchangeElementCollection> ElementSequence()
        {
            // For example, the element directions Req, Req, Rsp, Req give three groups of sizes 2,
            // 1 and 1. Runs of the same direction that are not adjacent stay separate. An empty
            // Items collection gives an empty sequence.
            ListCollection<TSExchangeElementCollection> sequence = new ListCollection<TSExchangeElementCollection>();
            TSExchangeElementCollection current = null;
            Direction direction = Direction.Req;
            foreach (TSExchangeElement element in Items)
            {
                if (current == null || element.Direction != direction)
                {
                    current = new TSExchangeElementCollection();
                    sequence.Add(current);
                    direction = element.Direction;
                }
                current.Add(element);
            }
            return sequence;
        }

        /// <summary>
        /// Replace the element items with the given sequences.
        /// </summary>
        /// <param name="collection">Element sequences</param>
        public void SetElementSequence(ListCollection<TSExchangeElementCollection> collection)
        {
            // Items are cleared before the new ones are added. Passing this exchange's own
            // ElementSequence() result is safe, because those groups are separate collections from
            // Items. A null argument throws after Items has already been cleared.
            Items.Clear();
            foreach (TSExchangeElementCollection elements in collection)
            {
                Items.AddRange(elements);
            }
        }

        /// <summary>
        /// Clone the TSExchange
        /// </summary>
        /// <returns>TSExchange object</returns>
        public virtual object Clone()
        {
            return new TSExchange(this);
        }
    }
}
