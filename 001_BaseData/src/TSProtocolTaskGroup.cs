/*
 * Named group of protocol tasks with an icon, written to XML as a TaskGroup with one Task element
 * per task; Clone deep-copies every task.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace BaseData
{
	[Serializable]
	[XmlType(TypeName = "TaskGroup")]
	public class TSProtocolTaskGroup : ICloneable
	{
		private string name;
		private ExchangeIcon icon;
		private TSProtocolTaskCollection taskBoxItems;

		#region DefineProperties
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

		/// <summary>
		/// Get-only: XmlSerializer adds items to the collection created in the constructor rather
		/// than replacing it, so that collection must exist before deserialization.
		/// </summary>
		[DisplayName("Protocol Tasks")]
		[XmlElement(ElementName="Task")]
		[Browsable(false)]
		[Description("Protocol tasks.")]
		public TSProtocolTaskCollection TaskBoxItems 
		{ 
			get { return taskBoxItems; }
		}
		#endregion
		#region Constructors
		public TSProtocolTaskGroup()
		{
			taskBoxItems = new TSProtocolTaskCollection();
		}
		
		/// <summary>
		/// Tasks are cloned one by one, so edits to the copy do not reach the source group.
		/// </summary>
		protected TSProtocolTaskGroup(TSProtocolTaskGroup obj)  : this()
		{
			Name = obj.Name;
			Icon = obj.Icon;
			foreach(TSProtocolTask task in obj.TaskBoxItems)
			{
				TaskBoxItems.Add((TSProtocolTask)task.Clone());
			}
		}
		#endregion
		#region ICloneable Members
		public object Clone()
		{
			return new TSProtocolTaskGroup(this);
		}
		#endregion
	}
}
