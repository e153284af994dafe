/*
 * Outcome values a controller can report: success, failure or bad arguments.
 */
namespace PrivaTo.Rest.Controllers.Util
{
    public enum StatusEnum
    {
        Successful,
        Failed,
        BadArguments
    }
}
