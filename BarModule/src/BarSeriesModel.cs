/*
 * Groups the SingleBarModel entries of one series with flags and an event count that describe how
 * the series is treated.
 */
using OxyPlot.Series;
using System.Collections.Generic;

namespace BarModule
{
    public class BarSeriesModel
    {
        public List<SingleBarModel> SingleBarModels { get; set; } = new List<SingleBarModel>();
        public bool HandleAsDelta { get; set; }
        public bool IsSingleEventOnBar { get; set; }
        public int EventsOnSeries { get; set; }
    }
}
