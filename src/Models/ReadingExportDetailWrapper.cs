/*
 * Holds one gauge's name, a float reading and its decimal digit count.
 */
namespace Ixviro.Models
{
    public class ReadingExportDetailWrapper
    {
        public string GaugeName { get; set; }
        public float Reading { get; set; }
        public int DecimalDigits { get; set; }
    }
}
