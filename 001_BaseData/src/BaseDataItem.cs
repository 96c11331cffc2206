/*
 * Abstract root for data items that expose their value through the untyped Item property;
 * XmlInclude lets XmlSerializer handle the listed derived types through this base.
 */
using System;
using System.Xml.Serialization;

namespace BaseData
{
	[Serializable]
	[XmlInclude(typeof(ByteVector))]
	[XmlInclude(typeof(McdData))]
	[XmlInclude(typeof(ValueObject))]
	[XmlInclude(typeof(DigitalData))]
	public abstract class BaseDataItem : IDataItem
	{
		#region Access methods

		/// <summary>
		/// Returns a items.
		/// </summary>
		[XmlIgnore]
		public abstract object Item { get; set; }

		#endregion

		protected BaseDataItem()
		{
		}
	}
}
