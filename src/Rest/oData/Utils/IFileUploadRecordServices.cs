/*
 * File and picture helpers: encode a user picture as Base64, build a file URL for an entity
 * instance and XPath, and decode Base64 data.
 */
using Prirenor.Metadata.Workportals;
using PrireNor.EntityManager;
using System;
using PrireNor.Web.Services.Rest.UserHandler.Model.ValueObject;

namespace PrivaTo.Rest.oData.Utils
{
    public interface IFileUploadRecordServices
    {
        string EncodeUserPictureToBase64(UserVO user);
        string GetFileURL(Guid entityId, int surrogateKey, string xpath, long? fileId = null);
        string DecodeDataFromBase64(string base64);
    }
}
