// Stand-in for the missing product library PrireNor.Web.Services.AshxRedirection.RenderFile: the
// handler page that serves a file that the stand-ins produced (the file store), by ?id= (or
// ?idFile=, or its name as ?file=); ?download=true sends it as an attachment. The signed-in session is required.
using System;
using System.Web;
using PrireNor.Authentication.Service;
using Prirenor.Injection;

namespace PrireNor.Web.Services.AshxRedirection.RenderFile
{
    public partial class RenderFileAspxHandler : System.Web.UI.Page
    {
        public override void ProcessRequest(HttpContext context)
        {
            var response = context.Response;
            var credential = ServiceLocator.GlobalLazyComponentForLegacyCode<IAuthenticationService>.Service.GetCurrentCredential(context);
            if (credential == null)
            {
                response.StatusCode = 401;
                response.ContentType = "text/plain";
                response.Write("the user is not authenticated");
                return;
            }
            var key = context.Request["id"] ?? context.Request["idFile"] ?? context.Request["file"];
            var file = string.IsNullOrEmpty(key) ? null : Stubs.FileStore.Find(key);
            if (file == null)
            {
                response.StatusCode = 404;
                response.ContentType = "text/plain";
                response.Write("The file does not exist");
                return;
            }
            var download = string.Equals(context.Request["download"], "true", StringComparison.OrdinalIgnoreCase);
            response.ContentType = file.ContentType ?? "application/octet-stream";
            response.AddHeader("Content-Disposition", (download ? "attachment" : "inline") + "; filename=\"" + file.Name + "\"");
            response.BinaryWrite(file.Content ?? new byte[0]);
        }
    }
}
