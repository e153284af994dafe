// Stand-in for the missing product library PrireNor.Web.Services.Rest.HomeHandler.Facade: the home's
// "my favorites": the signed-in user's favorite cases (FavoritesHandler) read from the process engine.
using System;
using System.Collections.Generic;
using System.Linq;
using PrireNor.Defs;
using PrireNor.Web.Services.Rest.FavoritesHandler.Facade;
using PrireNor.Web.Services.Rest.FavoritesHandler.Util;
using PrireNor.Web.Services.Rest.HomeHandler.Model.ValueObject;
using Prirenor.Injection.Attributes;

namespace PrireNor.Web.Services.Rest.HomeHandler.Facade
{
    public partial interface IHomeHandlerFacade
    {
        int FavoritesCount(ICredential credential);
        DataResponse MyFavorites(ICredential credential, int page, int pageSize);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class HomeHandlerFacade : IHomeHandlerFacade
    {
        /// <summary>The user's favorite cases that still exist, oldest favorite first.</summary>
        private static List<Stubs.CaseRecord> FavoriteCases(ICredential credential)
        {
            if (credential == null || credential.UserId <= 0)
            {
                return new List<Stubs.CaseRecord>();
            }
            return FavoritesHandlerFacade.Of(credential.UserId, FavoritesTypes.Case)
                .Select(f => { int id; return int.TryParse(f.ObjectReference, out id) ? Stubs.ProcessEngine.FindCase(id) : null; })
                .Where(c => c != null)
                .ToList();
        }

        public int FavoritesCount(ICredential credential)
        {
            return FavoriteCases(credential).Count;
        }

        /// <summary>A page of the favorite cases: each row's cells are the process name, the case number and the creation date.</summary>
        public DataResponse MyFavorites(ICredential credential, int page, int pageSize)
        {
            page = page < 1 ? 1 : page;
            pageSize = pageSize < 1 ? 10 : pageSize;
            var cases = FavoriteCases(credential);
            var rows = cases.Skip((page - 1) * pageSize).Take(pageSize).Select(c =>
            {
                var process = Stubs.ProcessEngine.FindProcess(c.ProcessId);
                var cells = new CellVo[1, 3];
                cells[0, 0] = new CellVo(process?.DisplayName ?? string.Empty);
                cells[0, 1] = new CellVo(c.RadNumber);
                cells[0, 2] = new CellVo(c.Created);
                return new Fields { IdCase = c.Id, IdWfClass = process?.Guid ?? Guid.Empty, Rows = cells };
            }).ToList();
            return new DataResponse
            {
                Rows = rows,
                TotalRecords = cases.Count,
                TotalPages = (int)Math.Ceiling(cases.Count / (double)pageSize),
                CurrentPage = page
            };
        }
    }
}
