// Stand-in for the missing product library PrireNor.Web.Interfaces.Services: the user-picture service
// (a user's picture as saved through the user handler, from the user directory).
using System;
using PrireNor.Organization.Users;
using Prirenor.Injection.Attributes;

namespace PrireNor.Web.Interfaces.Services
{
    /// <summary>A picture's bytes and its requested size.</summary>
    public partial class UserPictureData
    {
        public byte[] BytesData { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }

    public partial interface IUserPictureService
    {
        UserPictureData GetUserPicture(int idUser, int width, int height);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class UserPictureService : IUserPictureService
    {
        /// <summary>The user's saved picture (base64 text, optionally a data: URL); no bytes when the user has none.</summary>
        public UserPictureData GetUserPicture(int idUser, int width, int height)
        {
            var picture = UserDirectory.Find(idUser)?.Picture;
            byte[] bytes = new byte[0];
            if (!string.IsNullOrEmpty(picture))
            {
                var comma = picture.StartsWith("data:", StringComparison.OrdinalIgnoreCase) ? picture.IndexOf(',') : -1;
                try
                {
                    bytes = Convert.FromBase64String(comma >= 0 ? picture.Substring(comma + 1) : picture);
                }
                catch (FormatException)
                {
                    bytes = new byte[0];
                }
            }
            return new UserPictureData { BytesData = bytes, Width = width, Height = height };
        }
    }
}
