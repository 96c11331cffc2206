/*
 * Describes one protocol task for XML storage and property-grid editing: name, icon, tooltip,
 * frequency, custom assembly, class and task names, the name and body of its exchange, and its
 * list of task descriptions. Clone gives a deep copy of the exchange and of every description.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using VisualHint.SmartPropertyGrid;


namespace BaseData
{
	[Serializable]
	[XmlType(TypeName = "Task")]
	[Description("A protocol task.")]
	[DisplayName("Protocol Task")]
	public class TSProtocolTask : ICloneable
	{
		#region Private Data Members
		private string name;
		private ExchangeIcon icon;
		private int frequency;
		private string toolTip;
		private string customAssembly;
		private string customClass;
		private string customTask;
		private string exchangeName;
		private TSExchange exchange;
		#endregion
		#region Public Properties
		[XmlAttribute]
		public string Name 
		{ 
			get { return name;}
			set { name = value;}
		}
		[XmlAttribute]
		[DefaultValue(typeof(ExchangeIcon),"Default")]
		public ExchangeIcon Icon
		{
			get { return icon; }
			set { icon = value; }
		}
		[XmlAttribute]
		public string ToolTip 
		{ 
			get { return toolTip;}
			set { toolTip = value;}
		}
		/// <summary>
		/// The constructor sets 2000 to match this DefaultValue. The serializer can then leave the
		/// attribute out when it is 2000, and a task read back still gets 2000.
		/// </summary>
		[XmlAttribute]
		[DefaultValue(typeof(int),"2000")]
		public int Frequency
		{
			get { return frequency;}
			set { frequency = value;}
		}
		[Browsable(false)]
		[XmlAttribute]
		public string CustomAssembly 
		{ 
			get { return customAssembly;}
			set { customAssembly = value;}
		}
		/// <summary>
		/// Shown in the grid with an edit-list feel. It is one of the browsable settings, alongside
		/// name, icon, tooltip and frequency.
		/// </summary>
		[PropertyFeel("editlist")]
		[Description("Select custom class.")]
		[DisplayName("Custom Class")]
		[XmlAttribute]
		public string CustomClass 
		{ 
			get { return customClass;}
			set { customClass = value;}
		}
		[XmlAttribute]
		[Browsable(false)]
		public string CustomTask 
		{ 
			get { return customTask;}
			set { customTask = value;}
		}
		[XmlAttribute]
		[Browsable(false)]
		public string ExchangeName
		{ 
			get { return exchangeName;}
			set { exchangeName = value;}
		}
		[Browsable(false)]
		[XmlElement]
		public TSExchange Exchange 
		{ 
			get { return exchange;}
			set { exchange = value;}
		}
		[XmlElement(ElementName="TaskDescription")]
		[Browsable(false)]
		[DisplayName("Task Elements")]
		[Description("Task elements contained within this task.")]
		public TSProtocolTaskDescriptionCollection ProtocolTaskDescriptions { get; set; }
		#endregion
		#region Constructors
		public TSProtocolTask()
		{
			// Descriptions start as an empty collection, so the copy constructor and other callers
			// can enumerate them straight away.
			Frequency = 2000;
			ProtocolTaskDescriptions = new TSProtocolTaskDescriptionCollection();
		}
		/// <summary>
		/// Runs the default constructor first, so ProtocolTaskDescriptions exists before the clones
		/// are added. Strings and the icon are copied as they are, and a null Exchange stays null.
		/// </summary>
		protected TSProtocolTask(TSProtocolTask obj)  : this()
		{
			Name = obj.Name;
			Icon = obj.Icon;
			ToolTip = obj.ToolTip;
			Frequency = obj.Frequency;
			CustomAssembly = obj.CustomAssembly;
			CustomClass = obj.CustomClass;
			CustomTask = obj.CustomTask;
			ExchangeName = obj.ExchangeName;
			if(obj.Exchange != null)
				Exchange = (TSExchange)(obj.Exchange.Clone());
			foreach(TSProtocolTaskDescription taskDescription in obj.ProtocolTaskDescriptions)
			{
				ProtocolTaskDescriptions.Add((TSProtocolTaskDescription)taskDescription.Clone());
			}
		}
		#endregion
		#region ICloneable Members
		public object Clone()
		{
			return new TSProtocolTask(this);
		}
		#endregion
	}
}
