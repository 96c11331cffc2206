using System;


using BaseData;

namespace BaseData
{
	/// <summary>
	/// Stores Terminal Server statistics
	/// </summary>
	public class TSStatisticCollection : ListCollection<Statistic>, ICloneable
	{
		public TSStatisticCollection()
		{
			// One counter is added per StatisticItem value in enum order, so list index equals
			// (int)item. This assumes the enum values run 0..n-1 without gaps.
			foreach(StatisticItem si in Enum.GetValues(typeof(StatisticItem)))
				this.Add(new Statistic( ){ Tag = si });
		}

		/// <summary>
		/// Deep copy constructor for Clone()
		/// </summary>
		/// <param name="obj">copy source</param>
		protected TSStatisticCollection(TSStatisticCollection obj) : this()
		{
			// The chained default constructor has already filled the list with fresh counters;
			// they are cleared so only the cloned copies remain.
			this.Clear();
			foreach(Statistic stat in obj)
				this.Add((Statistic)stat.Clone());
		}

		#region EXT Functions

		#region Statistic methods

		/// <summary>
		/// Increments the statistic
		/// </summary>
		public void IncrementStatistic(StatisticItem statistic)
		{
			this[(int)statistic].Increment();
		}

		/// <summary>
		/// Gets statistic
		/// </summary>
		public uint GetStatistic(StatisticItem statistic)
		{
			// Only this getter is bounds-checked and returns uint.MaxValue when out of range; the
			// increment, set and clear methods index directly and throw.
			if( (int)statistic < this.Count )
				return this[(int)statistic].Stat;
			else
				return uint.MaxValue; 
		}

		/// <summary>
		/// Sets the statistic to the given value
		/// </summary>
		public void SetStatistic(StatisticItem statistic, uint value)
		{
			this[(int)statistic].Stat = value; 
		}

		/// <summary>
		/// Clears the statistic
		/// </summary>
		public void Clear(StatisticItem statistic)
		{
			this[(int)statistic].Reset();
		}

		/// <summary>
		/// Clears all statistics in the TSStatistick
		/// </summary>
		public void Reset()
		{
			for( int ii = 0; ii < this.Count; ii++ )
				Clear( (StatisticItem) ii );
		}

		#endregion //Statistic methods

		#endregion

		#region ICloneable Members

		public object Clone()
		{
			return new TSStatisticCollection( this );
		}

		#endregion
	}
}
