using System;

namespace Protocols
{
	/// <summary>
	/// ProtocolStatisticsNotification is used to notify attached listeners that a new statistic is available
	/// </summary>
	public class ProtocolStatisticsNotification : EventArgs
	{
		/// <summary>
		/// stores the statisticId
		/// </summary>
		int statisticId;

		/// <summary>
		/// stores the statistis value
		/// </summary>
		uint value;

		/// <summary>
		/// StatisticId
		/// </summary>
		public int StatisticId
		{
			get
			{ 
				return statisticId; 
			}
		}

		/// <summary>
		/// Value
		/// </summary>
		public uint Value
		{
			get
			{
				return value;
			}
		}

		/// <summary>
		/// Constructor/initializer
		/// </summary>
		/// <param name="statisticId"></param>
		/// <param name="value"></param>
		public ProtocolStatisticsNotification(int statisticId, uint value)
		{
			// Both values are fixed at construction and are read-only afterwards.
			this.statisticId	= statisticId;
			this.value			= value;
		}
	}
}
