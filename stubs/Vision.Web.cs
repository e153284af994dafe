// Stand-in for the missing product library Vision.Web: the generator of the proxy assemblies that
// call an external web service. The stand-in opens no connection, so it reaches only services
// described by a local WSDL file (file: url). For those it compiles no proxy: it writes the proxy's
// configuration (.config) and, under the proxy assembly's file name (.dll), a byte-for-byte copy of the
// service description (WSDL), so a caller gets both files but the .dll is not a loadable assembly.
// Any other url fails as an unreachable service would.
using System;
using System.IO;
using System.Net;
using System.Security;
using Prirenor.Injection.Attributes;

namespace Vision.Web
{
    public partial interface IProxyGeneratorFacade
    {
        /// <summary>Writes the proxy files of the service at url; answers the path of its .config (beside it, the .dll file holds a copy of the WSDL).</summary>
        void GenerateDownloadingResources(string url, NetworkCredential credentials, string webHelperContext, string project, ref string error,
            string workingFolder, out string assemblyPath, bool overwrite, string localAssembliesFolder, bool includeConfig,
            string proxyNamespace, string bindingName, string endpointName, bool downloadResources);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class ProxyGeneratorFacade : IProxyGeneratorFacade
    {
        public void GenerateDownloadingResources(string url, NetworkCredential credentials, string webHelperContext, string project, ref string error,
            string workingFolder, out string assemblyPath, bool overwrite, string localAssembliesFolder, bool includeConfig,
            string proxyNamespace, string bindingName, string endpointName, bool downloadResources)
        {
            var uri = new Uri(url);
            if (!uri.IsFile || !File.Exists(uri.LocalPath))
            {
                error = "The service " + url + " could not be reached.";
                throw new WebException(error, WebExceptionStatus.ConnectFailure);
            }
            var description = File.ReadAllBytes(uri.LocalPath);
            var name = "Proxy_" + Path.GetFileNameWithoutExtension(uri.LocalPath);
            var folder = string.IsNullOrEmpty(workingFolder) ? Path.GetTempPath() : workingFolder;
            Directory.CreateDirectory(folder);
            var dll = Path.Combine(folder, name + ".dll");
            var config = Path.Combine(folder, name + ".config");
            if (overwrite || !File.Exists(dll))
            {
                File.WriteAllBytes(dll, description);
            }
            File.WriteAllText(config,
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><proxy service=\"" + SecurityElement.Escape(url) +
                "\" project=\"" + SecurityElement.Escape(project ?? string.Empty) + "\" user=\"" + SecurityElement.Escape(credentials?.UserName ?? string.Empty) +
                "\" namespace=\"" + SecurityElement.Escape(proxyNamespace ?? name) + "\" /></configuration>");
            if (!string.IsNullOrEmpty(localAssembliesFolder))
            {
                Directory.CreateDirectory(localAssembliesFolder);
                File.Copy(dll, Path.Combine(localAssembliesFolder, name + ".dll"), true);
            }
            error = string.Empty;
            assemblyPath = config;
        }
    }
}
