using System.Linq;
using Newtonsoft.Json.Linq;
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

        /// <summary>
        /// Application_Start waits for the MAIN loader before it returns, so once the program
        /// answers, every step of that loader is done; LoaderController itself comes from the
        /// container through the controller list.
        /// </summary>
        [Fact]
        public void StartWaitsForTheMainLoader()
        {
            using (var host = new Host())
            {
                var main = (JObject)host.GetJson("api/Loader/Status").First();
                Assert.All(main.Properties(), step => Assert.Equal("Done", (string)step.Value));
            }
        }
    }
}
