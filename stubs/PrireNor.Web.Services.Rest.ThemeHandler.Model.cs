// Stand-in for the missing product library PrireNor.Web.Services.Rest.ThemeHandler.Model: an uploaded
// file handed back to the theme designer (for example a logo, as base64).
namespace PrireNor.Web.Services.Rest.ThemeHandler.Model
{
    public partial class FileResponse
    {
        public string FileName { get; set; }
        public string ContentType { get; set; }
        public long Size { get; set; }

        /// <summary>The file's bytes as base64.</summary>
        public string Data { get; set; }

        /// <summary>A data URL of the file ("data:image/png;base64,...").</summary>
        public string DataUrl { get; set; }
    }
}
