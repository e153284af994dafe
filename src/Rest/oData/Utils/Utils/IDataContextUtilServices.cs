/*
 * Looks up a Task either by Guid or by int id.
 */
using Prirenor.BusinessEntities.Processes;
using System;

namespace PrivaTo.Rest.oData.Utils.Utils
{
    public interface IDataContextUtilServices
    {
        Task GetTask(Guid idTask);

        Task GetTask(int idTask);
    }
}
