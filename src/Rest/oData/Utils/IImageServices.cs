/*
 * Contract for Base64 work: encoding a user's picture, encoding data located by entity, surrogate
 * key and XPath, and decoding it back.
 */
using System;
using PrireNor.Web.Services.Rest.UserHandler.Model.ValueObject;

namespace PrivaTo.Rest.oData.Utils
{
    public interface IImageServices
    {
        string EncodeUserPictureToBase64(UserVO user);

        string EncodeDataToBase64(Guid entityId, int surrogateKey, string xpath);

        string DecodeDataFromBase64(string base64);
    }
}
