// Stand-in for the missing product library PrireNor.Render.JQuery.DownloadFile: a file handed to the
// browser for download.
namespace PrireNor.Render.JQuery.DownloadFile
{
    public partial class DownloadFileInfo
    {
        public string FileName { get; set; }
        public string ContentType { get; set; } = "application/octet-stream";
        public byte[] Data { get; set; } = new byte[0];
    }
}
