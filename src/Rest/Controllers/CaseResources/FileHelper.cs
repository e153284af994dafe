/*
 * Pulls the first uploaded file out of the current HTTP request, reads it into a byte array and
 * validates it before returning the bytes. ExtractFileAsBinaryFromRequest is the public entry
 * point. It calls ExtractFileFromRequest and then ConvertFileToBinary, so the whole file is
 * buffered in memory first. Only then are the bare file name, the bytes and the blocked-extension
 * list passed to the upload validator, which is resolved through the service locator.
 */
using Prirenor.Injection;
using PrireNor.Configuration;
using PrireNor.FileValidator;
using System;
using System.IO;
using System.Linq;
using System.Web;

namespace PrivaTo.Rest.Controllers.CaseResources
{
    public sealed class FileHelper
    {
        // Extensiones de archivos que no se permitirán subir
        private const string forbiddenExtensions = "bat,exe,asp,aspx,dll";

        /// <summary>
        /// Throws ArgumentException when the request carries no file; fileName is assigned only
        /// after that check, so it holds a value only on a normal return.
        /// </summary>
        public byte[] ExtractFileAsBinaryFromRequest(HttpContext httpContext, out string fileName)
        {
            HttpPostedFile file = this.ExtractFileFromRequest(httpContext);

            if (file == null)
            {
                throw new ArgumentException("The file is required.");
            }

            var binaryData = this.ConvertFileToBinary(file);
            // Path.GetFileName drops any directory part the client sent, so "C:\docs\a.pdf"
            // becomes "a.pdf" before validation.
            fileName = Path.GetFileName(file.FileName);

            // Validation runs after reading, on the stripped name and the full byte array, so the
            // caller receives data only if this call returns normally.
            ServiceLocator.GlobalLazyComponentForLegacyCode<IFileUploadValidator>.Service.ValidateFileForUpload(fileName, binaryData, forbiddenExtensions, false);

            return binaryData;
        }

        private bool IsExtensionNotAllowed(string filename)
        {
            if (string.IsNullOrEmpty(filename))
            {
                return false;
            }

            // Obtenemos la extensión del archivo
            int ind = filename.LastIndexOf('.');
            if (ind <= 0)
            {
                return false;
            }

            string[] restrictedExtensions = { ".bat", ".exe" };

            string extensionFile = filename.Substring(ind, filename.Length - ind);

            return restrictedExtensions.Any(x => x == extensionFile);
        }

        /// <summary>
        /// Intenta convertir un archivo (creado desde una carga de multipart) a
        /// un arreglo de bytes
        /// </summary>
        /// <returns>Represenetación del archivo como un arreglo de bytes</returns>
        private byte[] ConvertFileToBinary(HttpPostedFile file)
        {
            // The buffer is sized from the posted ContentLength, so a zero-byte upload gives an
            // empty array.
            byte[] input = new byte[file.ContentLength];
            file.InputStream.Read(input, 0, file.ContentLength);
            return input;
        }

        private HttpPostedFile ExtractFileFromRequest(HttpContext httpContext)
        {
            HttpPostedFile file = null;

            // Only the first file of a multi-file upload is taken and the rest are ignored; with
            // no files the method returns null, which the caller turns into an ArgumentException.
            if (httpContext.Request.Files.Count > 0)
            {
                file = httpContext.Request.Files[0];
            }

            return file;
        }

        private void ValidUploadFileSize(HttpPostedFile file)
        {
            //Obtenemos el tamaño máximo de archivo de la configuración
            int maxFileSize = Prirenor.Injection.ServiceLocator.GlobalLazyComponentForLegacyCode<IConfigurationManager>.Service.GetEnvironmentParams().Params.UploadMaxFileSize;
            if (file.ContentLength > maxFileSize || file.ContentLength == 0)
            {
                throw new ArgumentException(string.Format("The file is either empty (0 bytes) or it exceeds the maximum upload size {0} bytes", maxFileSize));
            }
        }
    }
}
