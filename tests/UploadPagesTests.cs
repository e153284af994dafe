using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace PrivaTo.Tests
{
    /// <summary>
    /// The upload pages: App/MobileUpdates/Default (the mobile-app updates and their JSON
    /// definition file) and App/Upload (FormaUpload, FormaUploadError, UploadImageFile), posted back as
    /// a browser does (multipart, with the page's __VIEWSTATE and __EVENTVALIDATION).
    /// </summary>
    public class UploadPagesTests
    {
        private const string MobileUpdates = "App/MobileUpdates/Default.aspx";

        private static readonly byte[] Zip = Encoding.ASCII.GetBytes("PK\u0003\u0004 update");

        private static string Status(string html) => Regex.Match(html, "<span id=\"lblStatus\"[^>]*>([^<]*)</span>").Groups[1].Value;

        // P98: the .zip is kept as updates/Prirenor-<device>-<version>.zip and the definition file
        // names it as the device's current version.
        [Fact]
        public void MobileUpdatesStoresTheZipAndUpdatesTheDefinition()
        {
            using (var host = new Host())
            {
                var version = "9." + new Random().Next(1, 100000);
                var html = Host.Text(host.PostBack(MobileUpdates, new[] { ("ddlDevice", "android"), ("txtVersion", version), ("btnUpload", "Upload") },
                    ("fileUpdates", "build.zip", Zip)));
                Assert.Equal("Upload status: File uploaded!", Status(html));

                var stored = host.Get("App/MobileUpdates/updates/Prirenor-android-" + version + ".zip");
                Assert.Equal(HttpStatusCode.OK, stored.StatusCode);
                Assert.Equal(Zip, stored.Content.ReadAsByteArrayAsync().Result);

                var definition = JObject.Parse(Host.Text(host.Get("App/MobileUpdates/prirenor.mobile.updates.json.txt")));
                var android = definition["devices"]["android"];
                Assert.Equal(version, (string)android["currentVersion"]);
                Assert.Equal("App/MobileUpdates/updates/Prirenor-android-" + version + ".zip", (string)android["updates"][version]["url"]);
            }
        }

        // P98: a later upload of another device keeps the first device's updates; a second version of
        // one device becomes its current one and keeps the older.
        [Fact]
        public void MobileUpdatesKeepsTheOtherVersionsAndDevices()
        {
            using (var host = new Host())
            {
                var first = "7." + new Random().Next(1, 100000);
                var second = first + ".1";
                foreach (var (device, version) in new[] { ("ios", first), ("android", first), ("ios", second) })
                {
                    var html = Host.Text(host.PostBack(MobileUpdates, new[] { ("ddlDevice", device), ("txtVersion", version), ("btnUpload", "Upload") },
                        ("fileUpdates", "app.ZIP", Zip)));
                    Assert.Equal("Upload status: File uploaded!", Status(html));
                }
                var devices = JObject.Parse(Host.Text(host.Get("App/MobileUpdates/prirenor.mobile.updates.json.txt")))["devices"];
                Assert.Equal(second, (string)devices["ios"]["currentVersion"]);
                Assert.NotNull(devices["ios"]["updates"][first]);
                Assert.NotNull(devices["ios"]["updates"][second]);
                Assert.NotNull(devices["android"]["updates"][first]);
            }
        }

        // P98: the validators refuse a version that is not numbers and dots, a missing version and a
        // file that is not a .zip; nothing is stored.
        [Theory]
        [InlineData("abc", "build.zip", "The version must be numbers separated by dots.")]
        [InlineData("", "build.zip", "The version is required.")]
        [InlineData("5.5", "build.txt", "Only .zip files are allowed.")]
        public void MobileUpdatesValidatorsRefuseTheUpload(string version, string fileName, string message)
        {
            using (var host = new Host())
            {
                var html = Host.Text(host.PostBack(MobileUpdates, new[] { ("ddlDevice", "ios"), ("txtVersion", version), ("btnUpload", "Upload") },
                    ("fileUpdates", fileName, Zip)));
                Assert.Equal("", Status(html));
                Assert.Contains(message, Regex.Match(html, "<div id=\"sumUpload\".*?</div>", RegexOptions.Singleline).Value);
                Assert.Equal(HttpStatusCode.NotFound, host.Get("App/MobileUpdates/updates/Prirenor-ios-" + version + ".zip").StatusCode);
            }
        }

        // P101: the label comes from the resource, the text box is hidden, and a posted file is kept
        // (App/Render/RenderFileHandler.ashx serves it back by its id).
        [Fact]
        public void FormaUploadKeepsTheFile()
        {
            using (var host = PageHtml.Admin())
            {
                var page = WebPage.Open(host, "App/Upload/FormaUpload.aspx");
                Assert.Contains("<span id=\"spnFileUploadLabel\">File to upload</span>", page);
                Assert.Matches("id=\"txtUpload\"[^>]*style=\"visibility:hidden;\"|style=\"visibility:hidden;\"[^>]*id=\"txtUpload\"", page);

                var content = Encoding.UTF8.GetBytes("invoice " + Guid.NewGuid());
                var html = Host.Text(host.PostBack("App/Upload/FormaUpload.aspx", new (string, string)[0], ("file", "invoice.pdf", content)));
                var row = WebPage.Rows(html, "uploaded").Single();
                Assert.Equal("invoice.pdf", row[0]);
                Assert.Equal(content.Length.ToString(), row[2]);
                var kept = host.Get("App/Render/RenderFileHandler.ashx?id=" + row[1]);
                Assert.Equal(content, kept.Content.ReadAsByteArrayAsync().Result);
            }
        }

        // P102: the upload error page.
        [Fact]
        public void FormaUploadErrorSaysTheFileWasNotUploaded()
        {
            using (var host = PageHtml.Admin())
            {
                Assert.Contains("The file could not be uploaded.", WebPage.Open(host, "App/Upload/FormaUploadError.aspx"));
            }
        }

        // P103: an image is kept; any other file is refused.
        [Theory]
        [InlineData("photo.PNG", true)]
        [InlineData("notes.txt", false)]
        public void UploadImageFileKeepsOnlyImages(string fileName, bool kept)
        {
            using (var host = PageHtml.Admin())
            {
                var html = Host.Text(host.PostBack("App/Upload/UploadImageFile.aspx", new[] { ("Button1", "Upload") }, ("image", fileName, new byte[] { 0x89, 0x50, 0x4E, 0x47 })));
                var row = WebPage.Rows(html, "uploaded").Single();
                Assert.Equal(fileName, row[0]);
                Assert.Equal(kept ? "4" : "refused", row[2]);
            }
        }
    }
}
