/*
 * Wraps a result together with a status string, taken from the StatusEnum member name, and an
 * optional error reason; GetRestResponseVo defaults to Successful with no reason.
 */
namespace PrivaTo.Rest.Controllers.Util
{
    public class RestResponseVo<T>
    {
        public string status;
        public T result;
        public string errorReason;

        public static RestResponseVo<T> GetRestResponseVo(T result, StatusEnum status = StatusEnum.Successful, string errorReason = null)
        {
            return new RestResponseVo<T>()
            {
                errorReason = errorReason,
                status = status.ToString(),
                result = result
            };
        }
    }
}
