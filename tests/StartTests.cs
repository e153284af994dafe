using Xunit;

namespace PrivaTo.Tests
{
    public class StartTests
    {
        /// <summary>
        /// The first request runs Global's Application_Start under the host; api/Ping answers only
        /// when every step of the start has gone through.
        /// </summary>
        [Fact]
        public void StartedHostAnswersPing()
        {
            using (var host = new Host())
            {
                var ping = host.GetJson("api/Ping");
                Assert.Equal("ok", (string)ping["status_code"]);
            }
        }
    }
}
