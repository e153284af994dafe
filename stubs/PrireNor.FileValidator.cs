// Stand-in for the missing product library PrireNor.FileValidator: the upload validator (refuses a
// file with a forbidden extension, an empty file, or one above the UploadMaxFileSize setting).
using System;
using System.IO;
using System.Linq;
using Prirenor.Injection.Attributes;

namespace PrireNor.FileValidator
{
    public partial interface IFileUploadValidator
    {
        /// <summary>Throws ArgumentException when the file may not be uploaded.</summary>
        void ValidateFileForUpload(string fileName, byte[] data, string forbiddenExtensions, bool validateContent);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class FileUploadValidator : IFileUploadValidator
    {
        public void ValidateFileForUpload(string fileName, byte[] data, string forbiddenExtensions, bool validateContent)
        {
            if (string.IsNullOrWhiteSpace(fileName)) throw new ArgumentException("The file needs a name.");
            var extension = (Path.GetExtension(fileName) ?? "").TrimStart('.');
            var forbidden = (forbiddenExtensions ?? "").Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(e => e.Trim().TrimStart('.'));
            if (extension.Length > 0 && forbidden.Any(e => string.Equals(e, extension, StringComparison.OrdinalIgnoreCase)))
            {
                throw new ArgumentException("Files of type ." + extension + " may not be uploaded.");
            }
            if (data == null || data.Length == 0) throw new ArgumentException("The file is empty.");
            int max;
            if (int.TryParse(Prirenor.Settings.CSettingsFactory.Settings["UploadMaxFileSize"], out max) && max > 0 && data.Length > max)
            {
                throw new ArgumentException("The file exceeds the maximum upload size of " + max + " bytes.");
            }
        }
    }
}
