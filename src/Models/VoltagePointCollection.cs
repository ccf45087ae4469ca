/*
 * Keeps GaugeDetail items in a RingArray sized by the point count passed in.
 */
using Microsoft.Research.DynamicDataDisplay.Common;

namespace Ixviro.Models
{
    public class VoltagePointCollection : RingArray<GaugeDetail>
    {
        public VoltagePointCollection(int p_TotalPoints) : base(p_TotalPoints)
        {
        }
    }
}
