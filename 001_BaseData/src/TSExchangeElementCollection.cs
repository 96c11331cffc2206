/*
 * Holds a flat list of exchange elements that can also be read or replaced as runs of consecutive
 * elements sharing one direction.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace BaseData
{
	[Serializable]
	public class TSExchangeElementCollection : ListCollection<TSExchangeElement>
	{
		[Browsable(false)]
		[XmlIgnore]
		[Category("Item Sequences")]
		[Description("Sequences of exchange items")]
		public ListCollection<TSExchangeElementSequence> Sequences 
		{
			get
			{
				ListCollection<TSExchangeElementSequence> sequences = new ListCollection<TSExchangeElementSequence>();
				Direction direction = Direction.Rsp;
				TSExchangeElementSequence sequence = null;
				// A new sequence starts at the first element and at every change of direction. For
				// Req, Req, Rsp, Req this gives three sequences. The elements are shared, not
				// copied.
				for(int i = 0; i < Count; i++)
				{
					TSExchangeElement element = this[i];
					if(sequence == null || element.Direction != direction)
					{
						sequence = new TSExchangeElementSequence(element.Direction);
						sequences.Add(sequence);
						direction = element.Direction;
					}
					sequence.AddExchangeItem(element);
				}
				return sequences;
			}
			set
			{
				// Empties the list, then re-adds every element in order, forcing each element's
				// direction to that of its sequence.
				Clear();
				foreach(TSExchangeElementSequence sequence in value)
				{
					foreach(TSExchangeElement element in sequence.Items)
					{
						element.Direction = sequence.Direction;
						Add(element);
					}
				}
			}
		}
	}
}
