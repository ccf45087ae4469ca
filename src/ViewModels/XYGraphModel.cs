/*
 * Describes XY graph series: each legend names one series and holds its points, whose X is a float
 * and whose Y can be any object.
 */
using System.Collections.ObjectModel;

namespace Ixviro.ViewModels
{
    public class XYGraphLegend
    {
        public string LegendName { get; set; }
        public ObservableCollection<XYGraphPoint> XYGraphPoints { get; set; }
        
    }
    public class XYGraphPoint
    {        
        public object ReadingY { get; set; }
        public float ReadingX { get; set; }
    }
}
