using Prirenor.Metadata.Workportal.CustomColumns;
using System;

namespace PrivaTo.Rest.oData.Utils.WorkPortal
{
    /// <summary>
    /// Use the custom columns service to get the custom columns.
    /// </summary>
    public interface ICustomColumnsService
    {
        /// <summary>
        /// Get the custom columns.
        /// </summary>
        /// <param name="processId">process Id. Optional parameter. If he is not passed, then get the properties.columns.xml, else get the properties.columns.c_{process_id}.xml</param>
        /// <returns></returns>
        CustomColumn GetCustomColumns(Guid? processId = null);

        /// <summary>
        /// Get the column properties from the default columns.
        /// </summary>
        /// <returns></returns>
        CustomColumn GetDefaultCustomColumns();

    }
}
