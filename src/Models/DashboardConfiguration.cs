/*
 * Groups a dashboard's gauge record, panel mode, background image bytes, size, version text and
 * read-only flag as plain properties without change notices, with SerializedObject returning
 * JsonSerializeClass.JsonSerialize's text.
 */
using Ixviro.Common;

namespace Ixviro.Models
{
    public class DashboardConfiguration
    {
        public GaugeRecord GaugeRecord { get; set; }
        public PanelMode PanelMode { get; set; }
        public byte[] BackgroundImage { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public string Version { get; set; }
        public bool IsReadonly { get; set; }

        public string SerializedObject()
        {
            return JsonSerializeClass.JsonSerialize(this);
        }
    }
}
