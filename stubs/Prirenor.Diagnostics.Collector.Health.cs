// Stand-in for the missing product library Prirenor.Diagnostics.Collector.Health: availability tests
// (SMTP configuration, file system, web and REST services, generic results) run by an analyzer.
// The SMTP test opens no connection: it checks the configured server name.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;

namespace Prirenor.Diagnostics.Collector.Health
{
    /// <summary>The result of one availability test.</summary>
    public partial class HealthAnalyerItem
    {
        public string TestType { get; set; }

        public string Name { get; set; }

        public bool Available { get; set; }

        public string Message { get; set; }

        public long ElapsedMilliseconds { get; set; }
    }

    /// <summary>One availability test.</summary>
    public abstract partial class AvailabilityTest
    {
        protected AvailabilityTest(string testType, string name)
        {
            TestType = testType;
            Name = name;
        }

        public string TestType { get; }

        public string Name { get; }

        /// <summary>Runs the test: true when available; message tells why not.</summary>
        protected abstract bool Check(out string message);

        public HealthAnalyerItem Run()
        {
            var watch = Stopwatch.StartNew();
            bool available;
            string message;
            try
            {
                available = Check(out message);
            }
            catch (Exception e)
            {
                available = false;
                message = e.Message;
            }
            return new HealthAnalyerItem
            {
                TestType = TestType,
                Name = Name,
                Available = available,
                Message = message,
                ElapsedMilliseconds = watch.ElapsedMilliseconds
            };
        }
    }

    /// <summary>Whether an SMTP server is configured (a host name, optionally host:port); no connection is opened.</summary>
    public partial class SmtpAvailabilityTest : AvailabilityTest
    {
        private readonly string _server;

        public SmtpAvailabilityTest(string server) : base("SMTP", server ?? string.Empty)
        {
            _server = server;
        }

        protected override bool Check(out string message)
        {
            if (string.IsNullOrWhiteSpace(_server))
            {
                message = "No SMTP server is configured.";
                return false;
            }
            var host = _server.Split(':')[0];
            var ok = Uri.CheckHostName(host) != UriHostNameType.Unknown;
            message = ok ? "SMTP server configured (not contacted)." : "The SMTP server name is not valid.";
            return ok;
        }
    }

    /// <summary>Whether a folder exists and a file can be written in it.</summary>
    public partial class FileSystemTest : AvailabilityTest
    {
        private readonly string _path;

        public FileSystemTest(string path) : base("FILESYSTEM", path ?? string.Empty)
        {
            // A relative path (the UploadPath setting) is relative to the application's folder.
            _path = string.IsNullOrWhiteSpace(path) || Path.IsPathRooted(path) ? path : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path);
        }

        protected override bool Check(out string message)
        {
            if (string.IsNullOrWhiteSpace(_path) || !Directory.Exists(_path))
            {
                message = "The folder does not exist.";
                return false;
            }
            var probe = Path.Combine(_path, "healthcheck_" + Guid.NewGuid().ToString("N") + ".tmp");
            File.WriteAllText(probe, "health");
            File.Delete(probe);
            message = "The folder is writable.";
            return true;
        }
    }

    /// <summary>Whether a URL answers an HTTP request (any status below 500).</summary>
    public abstract partial class HttpAvailabilityTest : AvailabilityTest
    {
        private readonly string _url;
        private readonly string _method;

        protected HttpAvailabilityTest(string testType, string url, string method) : base(testType, url)
        {
            _url = url;
            _method = method;
        }

        protected override bool Check(out string message)
        {
            var request = (HttpWebRequest)WebRequest.Create(_url);
            request.Method = "GET";
            request.Timeout = 5000;
            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    message = "HTTP " + (int)response.StatusCode + (string.IsNullOrEmpty(_method) ? string.Empty : " (" + _method + ")");
                    return true;
                }
            }
            catch (WebException e) when (e.Response is HttpWebResponse)
            {
                var status = (int)((HttpWebResponse)e.Response).StatusCode;
                message = "HTTP " + status;
                return status < 500;
            }
        }
    }

    public partial class WebServiceAvilabilityTest : HttpAvailabilityTest
    {
        public WebServiceAvilabilityTest(string url, string method) : base("WEBSERVICE", url, method)
        {
        }
    }

    public partial class RestServiceAvilabilityTest : HttpAvailabilityTest
    {
        public RestServiceAvilabilityTest(string url, string method) : base("RESTSERVICE", url, method)
        {
        }
    }

    /// <summary>A test whose result is already known (e.g. a provider that was opened).</summary>
    public partial class GenericAvailabilityTest : AvailabilityTest
    {
        private readonly bool _available;

        public GenericAvailabilityTest(string testType, string name, bool available) : base(testType, name)
        {
            _available = available;
        }

        protected override bool Check(out string message)
        {
            message = _available ? "Available" : "Not available";
            return _available;
        }
    }

    /// <summary>Runs its tests in the order they were added.</summary>
    public partial class HealthAnalyzer
    {
        private readonly List<AvailabilityTest> _tests = new List<AvailabilityTest>();

        public void AddTest(AvailabilityTest test)
        {
            _tests.Add(test);
        }

        public List<HealthAnalyerItem> Analyze()
        {
            return _tests.ConvertAll(t => t.Run());
        }
    }
}
