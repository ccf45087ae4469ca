/*
 * Plain data row pairing a gauge name with one timed reading.
 */
using System;

namespace Ixviro.Models
{
    public class ExportDetail
    {
        public DateTime CreationTime { get; set; }
        public double Reading { get; set; }
        public string GaugeName { get; set; }
    }
}
