/*
 * Keeps one process-wide list of statistic descriptions behind a lazily created singleton. Callers
 * reach it through Instance, register descriptions and later ask for the active ones, either all
 * of them or only one category. Each query returns a new list, so changing the result leaves the
 * registry untouched.
 */
using System;
using System.Linq;

namespace BaseData
{
	/// <summary>
	/// Statistics management
	/// </summary>
	public class StatisticsManager
	{
		#region Singleton
		private static volatile StatisticsManager instance;
		private static object syncRoot = new Object();

		private StatisticsManager ()
		{
			statisticDescriptions = new ListCollection<StatisticDescription>();
		}

		public static StatisticsManager Instance
		{
			get
			{
				// The outer test skips the lock once the instance exists. The inner test stops two
				// threads that both saw null from each creating an instance. Because the field is
				// volatile, the second check sees the latest write.
				if (instance == null)
				{
					lock (syncRoot)
					{
						if (instance == null)
							instance = new StatisticsManager();
					}
				}
				return instance;
			}
		}
		#endregion
		#region Task Links
		private ListCollection<StatisticDescription> statisticDescriptions;
		public ListCollection<StatisticDescription> StatisticDescriptions { get { return statisticDescriptions; } }
		public void RegisterDescription(StatisticDescription statisticDescription)
		{
			StatisticDescriptions.Add(statisticDescription);
		}
		public ListCollection<StatisticDescription> ActiveStatisticDescriptions()
		{
            var statisticDescription = from sd in StatisticDescriptions where sd.Active == true select sd;
			ListCollection<StatisticDescription> activeStatistic = new ListCollection<StatisticDescription>();
			activeStatistic.AddRange(statisticDescription);
			return activeStatistic;
		}
		public ListCollection<StatisticDescription> ActiveStatisticDescriptions(string catagory)
		{
			// Category matching uses string equality, so it is exact and case-sensitive, and a
			// null category matches only descriptions whose category is also null.
			var statisticDescription = from sd in StatisticDescriptions where sd.Active == true && sd.Catagory == catagory select sd;
			ListCollection<StatisticDescription> activeStatistic = new ListCollection<StatisticDescription>();
			activeStatistic.AddRange(statisticDescription);
			return activeStatistic;
		}
		#endregion
	}
}
