/*
 * Holds a run of exchange elements that all carry one direction;
 * TSExchangeElementCollection.Sequences builds and reads these runs.
 */
using System;
using System.ComponentModel;

namespace BaseData
{
	public class TSExchangeElementSequence : ICloneable
	{
		private Direction direction;
		private ListCollection<TSExchangeElement> items;

		[Category("Item Sequences")]
		[Description("Direction of sequence of exchange items")]
		public Direction Direction 
		{
			get { return direction; }
			set { direction = value; }
		}
		[Category("Item Sequences")]
		[Description("Sequence of exchange items")]
		public ListCollection<TSExchangeElement> Items 
		{
			get { return items; }
		}

		public TSExchangeElementSequence()
		{
			items = new ListCollection<TSExchangeElement>();
		}
		public TSExchangeElementSequence(Direction direction):this()
		{
			Direction = direction;
		}
		protected TSExchangeElementSequence(TSExchangeElementSequence obj): this()
		{
			Direction = obj.Direction;
			foreach(TSExchangeElement element in obj.Items)
			{
				// Items are cloned, so the copied sequence owns separate element objects.
				AddExchangeItem((TSExchangeElement)element.Clone());
			}
		}

		public void AddExchangeItem(TSExchangeElement exchangeElement)
		{
			// Overwrites the element's own direction so every item matches the sequence. Changing
			// Direction later does not update items already added.
			exchangeElement.Direction = Direction;
			Items.Add(exchangeElement);
		}
		#region ICloneable Members
		public Object Clone()
		{
			return new TSExchangeElementSequence(this);
		}
		#endregion
	}
}
