// Stand-in for the missing product library PrireNor.Web.Services.Rest.FavoritesHandler.Facade: the
// users' favorites (an object reference, e.g. a case id, and its kind), kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using PrireNor.Organization.Users;
using PrireNor.Web.Services.Rest.FavoritesHandler.Util;
using Prirenor.Injection.Attributes;

namespace PrireNor.Web.Services.Rest.FavoritesHandler.Facade
{
    /// <summary>One favorite of a user.</summary>
    public partial class FavoriteRecord
    {
        public Guid Id { get; set; }
        public int UserId { get; set; }
        public string ObjectReference { get; set; }
        public FavoritesTypes Type { get; set; }
        public DateTime Created { get; set; }
    }

    public partial interface IFavoritesHandlerFacade
    {
        /// <summary>Saves the favorite (or finds the same one saved before); returns its id.</summary>
        Guid SaveFavorite(int userId, string objectReference, FavoritesTypes? type);

        bool DeleteFavorite(Guid idFavorite);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class FavoritesHandlerFacade : IFavoritesHandlerFacade
    {
        private static readonly List<FavoriteRecord> _favorites = new List<FavoriteRecord>();

        /// <summary>The favorites of a user, optionally of one kind, oldest first.</summary>
        public static List<FavoriteRecord> Of(int userId, FavoritesTypes? type = null)
        {
            lock (_favorites)
            {
                return _favorites.Where(f => f.UserId == userId && (type == null || f.Type == type)).OrderBy(f => f.Created).ToList();
            }
        }

        public Guid SaveFavorite(int userId, string objectReference, FavoritesTypes? type)
        {
            if (UserDirectory.Find(userId) == null)
            {
                throw new ArgumentException("The user " + userId + " does not exist.");
            }
            if (string.IsNullOrWhiteSpace(objectReference))
            {
                throw new ArgumentException("idObject is required.");
            }
            var kind = type ?? FavoritesTypes.Case;
            if (kind == FavoritesTypes.Case)
            {
                int caseId;
                if (!int.TryParse(objectReference.Trim(), out caseId) || Stubs.ProcessEngine.FindCase(caseId) == null)
                {
                    throw new ArgumentException("The case " + objectReference + " does not exist.");
                }
            }
            lock (_favorites)
            {
                var existing = _favorites.FirstOrDefault(f => f.UserId == userId && f.Type == kind && f.ObjectReference == objectReference.Trim());
                if (existing != null)
                {
                    return existing.Id;
                }
                var favorite = new FavoriteRecord { Id = Guid.NewGuid(), UserId = userId, ObjectReference = objectReference.Trim(), Type = kind, Created = DateTime.Now };
                _favorites.Add(favorite);
                return favorite.Id;
            }
        }

        public bool DeleteFavorite(Guid idFavorite)
        {
            lock (_favorites)
            {
                return _favorites.RemoveAll(f => f.Id == idFavorite) > 0;
            }
        }
    }
}
