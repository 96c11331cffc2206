/*
 * Describes one group of statistics: an active flag, a category that StatisticsManager filters on,
 * a description and a list of Statistic objects.
 */
namespace BaseData
{
	public class StatisticDescription
	{
		#region Properties
		public bool Active { get; set; }
		public string Catagory { get; set; }
		public string Description { get; set; }
		public ListCollection<Statistic> Statistics { get; set; }
		#endregion
		#region Constructors
		public StatisticDescription()
		{
			Statistics = new ListCollection<Statistic>();
		}
		public StatisticDescription(bool active, string catagory, string description, Statistic statistic) : this()
		{
			Active = active;
			Catagory = catagory;
			Description = description;
			// The parameterless constructor runs first, so Statistics already exists when the
			// single statistic is added.
			Statistics.Add(statistic);
		}
		public StatisticDescription(bool active, string catagory, string description, ListCollection<Statistic> statistics) : this()
		{
			Active = active;
			Catagory = catagory;
			Description = description;
			Statistics.AddRange(statistics);
		}
		#endregion
	}
}
