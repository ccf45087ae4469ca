/*
 * Holds a vibration result's peak frequency, per-axis maxima and decimal digit count, and turns
 * itself into JSON through the shared serializer.
 */
using Ixviro.Common;


namespace Ixviro.ViewModels
{
    public class VibeSenseData
    {
        public double peakFrequency { get; set; }
        public double maxValueDX { get; set; }
        public double maxValueDY { get; set; }
        public double maxValueDZ { get; set; }
        public int DecimalDigits { get; set; }

        public string SerializedObject()
        {
            return Ixviro.Common.JsonSerializeClass.JsonSerialize(this);
        }  
    }
}
