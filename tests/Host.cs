using System;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;

namespace PrivaTo.Tests
{
    /// <summary>
    /// The program as scripts/start.sh serves it (PRIVATO_URL): each test signs in on a client of its
    /// own, so that sessions don't mix.
    /// </summary>
    public sealed class Host : IDisposable
    {
        public static readonly Uri BaseAddress =
            new Uri(Environment.GetEnvironmentVariable("PRIVATO_URL") ?? "http://127.0.0.1:8090/");

        public Host()
        {
            Cookies = new CookieContainer();
            Client = new HttpClient(new HttpClientHandler { CookieContainer = Cookies, AllowAutoRedirect = false })
            {
                BaseAddress = BaseAddress,
                Timeout = TimeSpan.FromMinutes(3)
            };
        }

        public CookieContainer Cookies { get; }

        public HttpClient Client { get; }

        public HttpResponseMessage Get(string path) => Client.GetAsync(path).Result;

        public JToken GetJson(string path)
        {
            var response = Get(path);
            var body = response.Content.ReadAsStringAsync().Result;
            if (!response.IsSuccessStatusCode)
            {
                throw new HttpRequestException((int)response.StatusCode + " " + path + ": " + body);
            }
            return JToken.Parse(body);
        }

        public void Dispose() => Client.Dispose();
    }
}
