/*
 * Holds the inputs for one chart series: the data collection, the names of its category and value
 * bindings, the series type, a display name and a color. Only Legend and Color can be changed
 * after construction; everything else is fixed by the constructor.
 */
using System.Collections.Generic;
using System.Collections;
using System.Windows.Media;

namespace ValtaDex.Planner.UtilityUI
{
    public class ChartHelper
    {
        public string Legend { get; set; }
        public Color Color { get; set; }
        public IEnumerable Data { get; private set; }
        public string CatBinding { get; private set; }
        public string ValBinding { get; private set; }
        public ChartSeriesType SeriesType { get; private set; }
        internal string FriendlyName { get; private set; }

        /// <summary>
        /// Arguments are stored as given, with no null checks, and Legend starts out null.
        /// </summary>
        public ChartHelper(IEnumerable data, string catBinding, string valBinding, ChartSeriesType seriesType, string friendlyName, Color color)
        {
            this.Data = data;
            this.CatBinding = catBinding;
            this.ValBinding = valBinding;
            this.SeriesType = seriesType;
            this.FriendlyName = friendlyName;
            this.Color = color;
        }
    }
}
