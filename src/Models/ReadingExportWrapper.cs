using Ixviro.Common;
using Ixviro.Models;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Ixviro.Models
{
    public class ReadingExportWrapper
    {
        public ReadingExportWrapper()
        {
            ReadingExportDetailWrappers = new List<ReadingExportDetailWrapper>();
        }
        public List<ReadingExportDetailWrapper> ReadingExportDetailWrappers { get; set; }

        public string SerializedObject()
        {
            return JsonSerializeClass.JsonSerialize(this);
        }
    }
}
