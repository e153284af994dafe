/*
 * Extension helpers that map a task's expiration date to a display colour and a case state code to
 * a state name.
 */
namespace PrivaTo.Rest.oData.Utils.Utils
{
    using System;

    using PrireNor.Defs;
    using PrireNor.WFES.Util;

    public static class Utils
    {
        public static string GetTaskTypeColor(this DateTime? expirationDate)
        {
            // No expiration date gives black, and so do LATE and any state not listed.
            if (expirationDate is null)
                return "black";

            switch (TaskUtility.GetTaskState((DateTime)expirationDate))
            {
                case ETaskState.TODAY: return "green";
                case ETaskState.CRITICAL: return "yellow";
                case ETaskState.OVERDUE: return "red";
                case ETaskState.LATE:
                default:
                    return "black";
            }
        }

        public static string GetCaseState(this string idCaseState)
        {
            // Only "5" and "4" have names of their own; any other code, including null, is
            // reported as Running.
            switch (idCaseState)
            {
                case "5": return "Completed";
                case "4": return "Aborted";
            }

            return "Running";
        }
    }
}
