/*
 * Names and places OData trace files on premise: file names come from the cleaned title and
 * extension, and files go to an OData subfolder of the project Traces folder.
 */
using System;
using System.Diagnostics;
using PrireNor.Defs.Traces;

namespace PrivaTo.Rest.oData.Trace
{
    public class ODataOnPremiseTraceStrategy : OnPremiseTraceBase<ODataTraceProperties>
    {
        private const string OData = "OData";
        public override string GetFileName(ODataTraceProperties properties)
        {
            var cleanFileName = FileNameUtil.Truncate(FileNameUtil.RemoveInvalidCharsFromFileName("OData_" + properties.Title), 250);

            // Error traces get a UTC yyyyMMdd prefix, and every other level uses the base class
            // name prefix.
            if (properties.Level == TraceLevel.Error)
                return $"{DateTime.UtcNow:yyyyMMdd}_{cleanFileName}.{properties.Extension}";

            return GetNamePrefix() + "_" + cleanFileName + "." + properties.Extension;
        }

        public override string GetFilePath(ODataTraceProperties properties)
        {
            return System.IO.Path.Combine(Prirenor.Settings.CPathManager.PrireNorPaths.GetProjectFolder(Prirenor.Settings.CPathManager.EProjectFolder.Traces), OData);
        }
    }
}
