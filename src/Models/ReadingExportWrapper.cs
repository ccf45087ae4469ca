/*
 * Wraps a list of reading details, which the constructor starts empty rather than null;
 * SerializedObject returns JsonSerializeClass.JsonSerialize's text.
 */
using Ixviro.Common;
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
