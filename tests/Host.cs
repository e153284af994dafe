/*
 * Gives each test its own HTTP client for the running program, with its own cookie jar, so a
 * session cookie set by SignIn goes with that client's later requests and no other. Requests go
 * through ResendUnanswered, which sends a request a second time if the first gets no answer within
 * a minute. The helpers block on each task's Result, so tests stay synchronous. GetJson throws on
 * a non-success status, while Json parses any reply. PostBack first fetches a page to copy its
 * hidden WebForms fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

// The tests share one started program and its database: one test at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace PrivaTo.Tests
{
    /// <summary>
    /// The program as scripts/start.sh serves it (PRIVATO_URL): each test signs in on a client of its
    /// own, so that sessions don't mix.
    /// </summary>
    public sealed class Host : IDisposable
    {
        /// <summary>
        /// The trailing slash matters: relative paths such as "Rest/Session/User" resolve under it,
        /// and without it the last segment of the base would be replaced.
        /// </summary>
        public static readonly Uri BaseAddress =
            new Uri(Environment.GetEnvironmentVariable("PRIVATO_URL") ?? "http://127.0.0.1:8090/");

        public Host()
        {
            Cookies = new CookieContainer();
            // Redirects are not followed, so a test sees a 302 and its Location itself; the shared
            // container keeps the cookies between requests.
            var handler = new HttpClientHandler { CookieContainer = Cookies, AllowAutoRedirect = false };
            // The client's own timeout is switched off so that it cannot cut into the retry; the
            // one-minute limit per attempt comes from ResendUnanswered.
            Client = new HttpClient(new ResendUnanswered { InnerHandler = handler })
            {
                BaseAddress = BaseAddress,
                Timeout = System.Threading.Timeout.InfiniteTimeSpan
            };
        }

        public CookieContainer Cookies { get; }

        public HttpClient Client { get; }

        public HttpResponseMessage Get(string path) => Client.GetAsync(path).Result;

        public HttpResponseMessage Post(string path, HttpContent content) => Client.PostAsync(path, content).Result;

        public HttpResponseMessage PostForm(string path, params (string Key, string Value)[] fields) =>
            Post(path, new FormUrlEncodedContent(fields.Select(f => new KeyValuePair<string, string>(f.Key, f.Value))));

        public HttpResponseMessage PostJson(string path, object body) =>
            Post(path, new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json"));

        /// <summary>Signs in through api/Authentication/User; the session cookie stays with this client.</summary>
        public JObject SignIn(string user = "admin", string password = "admin123", string domain = "domain")
        {
            var response = PostForm("api/Authentication/User", ("domain", domain), ("user", user), ("password", password));
            var body = JObject.Parse(response.Content.ReadAsStringAsync().Result);
            // A refusal throws with the whole reply in the message; a reply that is not JSON
            // already throws in Parse.
            if (body.Value<bool>("isAuthenticate") != true)
            {
                throw new InvalidOperationException("Sign-in refused: " + body);
            }
            return body;
        }

        /// <summary>Signs every request of this client in with HTTP Basic (as a browser does after the prompt).</summary>
        public Host BasicAuth(string user, string password)
        {
            // Sets a default header, so it applies to every later request of this client; it
            // returns the host so that it can be chained after the constructor.
            Client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue(
                "Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password)));
            return this;
        }

        public static string Text(HttpResponseMessage response) => response.Content.ReadAsStringAsync().Result;

        /// <summary>
        /// A WebForms postback: GETs the page, then POSTs its hidden fields (__VIEWSTATE,
        /// __EVENTVALIDATION...) with the fields given; multipart when a file (field, name, bytes) is given.
        /// </summary>
        public HttpResponseMessage PostBack(string path, (string Key, string Value)[] fields, (string Field, string FileName, byte[] Content)? file = null)
        {
            var page = Text(Get(path));
            // The pattern needs the attributes in the order type, name, id, value, and names of
            // "__" plus capital letters. Hidden fields that the caller also passes are dropped, so
            // for example a given __EVENTTARGET replaces the page's one.
            var hidden = System.Text.RegularExpressions.Regex.Matches(page, "<input type=\"hidden\" name=\"(__[A-Z]+)\" id=\"[^\"]*\" value=\"([^\"]*)\"")
                .Cast<System.Text.RegularExpressions.Match>()
                .Select(m => (m.Groups[1].Value, System.Net.WebUtility.HtmlDecode(m.Groups[2].Value)))
                .Where(h => !fields.Any(f => f.Key == h.Item1));
            var all = hidden.Concat(fields).ToList();
            if (file == null)
            {
                return PostForm(path, all.ToArray());
            }
            var multipart = new MultipartFormDataContent();
            foreach (var field in all)
            {
                // A null value goes as an empty string. Clearing the content type keeps each part
                // a plain form field, without a text/plain header.
                var part = new StringContent(field.Item2 ?? "");
                part.Headers.ContentType = null;
                multipart.Add(part, field.Item1);
            }
            multipart.Add(new ByteArrayContent(file.Value.Content), file.Value.Field, file.Value.FileName);
            return Post(path, multipart);
        }

        public static JToken Json(HttpResponseMessage response) => JToken.Parse(response.Content.ReadAsStringAsync().Result);

        public JToken GetJson(string path)
        {
            var response = Get(path);
            var body = response.Content.ReadAsStringAsync().Result;
            if (!response.IsSuccessStatusCode)
            {
                // The message reads like "401 Rest/Session/User: {...}", with the status, the path
                // and the body.
                throw new HttpRequestException((int)response.StatusCode + " " + path + ": " + body);
            }
            return JToken.Parse(body);
        }

        public void Dispose() => Client.Dispose();

        /// <summary>
        /// Mono's FastCGI server now and then drops a request without answering (nginx logs 499 and the
        /// program never sees it): a request left unanswered for a minute is sent once more.
        /// </summary>
        private sealed class ResendUnanswered : DelegatingHandler
        {
            protected override async System.Threading.Tasks.Task<HttpResponseMessage> SendAsync(
                HttpRequestMessage request, System.Threading.CancellationToken cancellationToken)
            {
                // The body is buffered before the first send because that send can consume the
                // content, and a copy made later needs the bytes.
                var body = request.Content == null ? null : await request.Content.ReadAsByteArrayAsync();
                for (var attempt = 1; ; attempt++)
                {
                    // Each attempt gets its own one-minute token.
                    using (var timeout = new System.Threading.CancellationTokenSource(TimeSpan.FromMinutes(1)))
                    {
                        try
                        {
                            // A request message cannot be sent twice, so the second attempt sends
                            // a copy.
                            return await base.SendAsync(attempt == 1 ? request : Copy(request, body), timeout.Token);
                        }
                        catch (OperationCanceledException) when (attempt == 1 && timeout.IsCancellationRequested)
                        {
                        }
                    }
                }
            }

            /// <summary>
            /// Headers are copied without validation so that any value accepted on the original is
            /// taken as is. Content headers such as the content type are copied only when there is
            /// a body.
            /// </summary>
            private static HttpRequestMessage Copy(HttpRequestMessage request, byte[] body)
            {
                var copy = new HttpRequestMessage(request.Method, request.RequestUri);
                foreach (var header in request.Headers)
                {
                    copy.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
                if (body != null)
                {
                    copy.Content = new ByteArrayContent(body);
                    foreach (var header in request.Content.Headers)
                    {
                        copy.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                }
                return copy;
            }
        }
    }
}
