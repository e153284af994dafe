/*
 * Builds the cloud trace file name from the title and extension, adding a random suffix so names
 * differ.
 */
using PrireNor.Defs.Traces;
using System;

namespace PrivaTo.Rest.oData.Trace
{
    public class ODataCloudTraceStrategy : CloudTraceBase<ODataTraceProperties>
    {
        public override string GetFileName(ODataTraceProperties properties)
        {
            var fileName = FileNameUtil.Truncate(FileNameUtil.RemoveInvalidCharsFromFileName("OData_" + properties.Title), 250);
            var id = $"{Guid.NewGuid():N}";
            // The N format gives 32 hex digits with no hyphens, and only the first 7 are kept as
            // the suffix.
            fileName = fileName + "_" + id.Substring(0, 7) + "." + properties.Extension;
            return fileName;
        }
    }
}
