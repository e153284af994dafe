// Stand-in for the missing product library Prirenor.Rest.Framework: the error body of a REST answer.
namespace Prirenor.Rest.Framework
{
    public partial class RestError
    {
        public RestError(string code, string message)
        {
            Code = code;
            Message = message;
        }

        public string Code { get; }
        public string Message { get; }
    }
}
