// Stand-in for the missing product library PrireNor.Web.Services.Rest.QueryFormHandler.Facade: the
// stored query forms of the users (saved, shared with users or groups, transferred), kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using PrireNor.Defs;
using PrireNor.Organization.Users;
using Prirenor.BusinessEntities.Forms;
using Prirenor.Injection.Attributes;

namespace PrireNor.Web.Services.Rest.QueryFormHandler.Facade
{
    /// <summary>The outcome of a transfer of stored query forms.</summary>
    public partial class TransferStoredQueriesResult
    {
        public bool result { get; set; }
        public string description { get; set; }
    }

    public partial interface IQueryFormHandlerFacade
    {
        List<StoredQueryForm> GetAndSortAllStoredQueryForms(ICredential credential);
        bool DeleteStoredQueryForm(ICredential credential, int idStoredQueryForm);
        int SaveStoredQueryForm(ICredential credential, int id, Guid guid, string definition, string users, string groups);
        List<StoredQueryForm> GetQueriesByUser(Guid guidUser);
        TransferStoredQueriesResult TransferStoredQueriesFromOwner(Guid guidUserSource, Guid guidUserTarget, ICredential credential);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class QueryFormHandlerFacade : IQueryFormHandlerFacade
    {
        private static readonly object Sync = new object();
        private static readonly List<StoredQueryForm> Forms = new List<StoredQueryForm>();
        private static int _nextId;

        /// <summary>The user's own forms and those shared with him or his groups, his own first, then by definition.</summary>
        public List<StoredQueryForm> GetAndSortAllStoredQueryForms(ICredential credential)
        {
            var userId = credential?.UserId ?? 0;
            var user = UserDirectory.Find(userId);
            var groups = new HashSet<Guid>(UserDirectory.Org("Group")
                .Where(g => user != null && user.Groups.Contains(g.Name, StringComparer.OrdinalIgnoreCase)).Select(g => g.Guid));
            lock (Sync)
            {
                return Forms
                    .Where(f => f.IdUser == userId || f.UsersToShareWith.Any(u => u.IdUser == userId) || f.GroupsToShareWith.Any(g => groups.Contains(g.IdGroup)))
                    .OrderByDescending(f => f.IdUser == userId)
                    .ThenBy(f => f.Definition, StringComparer.OrdinalIgnoreCase)
                    .Select(f => Copy(f, userId))
                    .ToList();
            }
        }

        public bool DeleteStoredQueryForm(ICredential credential, int idStoredQueryForm)
        {
            lock (Sync)
            {
                return Forms.RemoveAll(f => f.Id == idStoredQueryForm && f.IdUser == (credential?.UserId ?? 0)) > 0;
            }
        }

        /// <summary>Creates (id 0) or updates the user's form; returns its id.</summary>
        public int SaveStoredQueryForm(ICredential credential, int id, Guid guid, string definition, string users, string groups)
        {
            if (string.IsNullOrWhiteSpace(definition))
            {
                throw new ArgumentException("A stored query form needs a definition.");
            }
            Newtonsoft.Json.Linq.JToken.Parse(definition);
            var userId = credential?.UserId ?? 0;
            lock (Sync)
            {
                StoredQueryForm form;
                if (id == 0)
                {
                    form = new StoredQueryForm { Id = ++_nextId, IdUser = userId };
                    Forms.Add(form);
                }
                else
                {
                    form = Forms.FirstOrDefault(f => f.Id == id) ?? throw new KeyNotFoundException($"Stored query form {id} does not exist.");
                    if (form.IdUser != userId)
                    {
                        throw new UnauthorizedAccessException($"Stored query form {id} belongs to another user.");
                    }
                }
                form.Guid = guid;
                form.Definition = definition;
                form.UsersToShareWith = Split(users).Select(u => new StoredQueryFormUser { IdUser = ParseUser(u) }).Where(u => u.IdUser > 0).ToList();
                form.GroupsToShareWith = Split(groups).Select(g => Guid.TryParse(g, out var gg) ? gg : Guid.Empty)
                    .Where(g => g != Guid.Empty).Select(g => new StoredQueryFormGroup { IdGroup = g }).ToList();
                return form.Id;
            }
        }

        public List<StoredQueryForm> GetQueriesByUser(Guid guidUser)
        {
            var user = UserDirectory.Find(guidUser) ?? throw new KeyNotFoundException($"User {guidUser} does not exist.");
            lock (Sync)
            {
                return Forms.Where(f => f.IdUser == user.Id).Select(f => Copy(f, user.Id)).ToList();
            }
        }

        public TransferStoredQueriesResult TransferStoredQueriesFromOwner(Guid guidUserSource, Guid guidUserTarget, ICredential credential)
        {
            var source = UserDirectory.Find(guidUserSource);
            var target = UserDirectory.Find(guidUserTarget);
            if (source == null || target == null)
            {
                return new TransferStoredQueriesResult { result = false, description = "Unknown source or target user." };
            }
            lock (Sync)
            {
                var moved = Forms.Where(f => f.IdUser == source.Id).ToList();
                foreach (var form in moved)
                {
                    form.IdUser = target.Id;
                }
                return new TransferStoredQueriesResult { result = true, description = $"{moved.Count} stored query forms transferred from {source.Login} to {target.Login}." };
            }
        }

        private static IEnumerable<string> Split(string list)
        {
            return (list ?? string.Empty).Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).Where(s => s.Length > 0);
        }

        private static int ParseUser(string value)
        {
            if (int.TryParse(value, out var id))
            {
                return id;
            }
            return Guid.TryParse(value, out var guid) ? UserDirectory.Find(guid)?.Id ?? 0 : 0;
        }

        private static StoredQueryForm Copy(StoredQueryForm form, int readerId)
        {
            return new StoredQueryForm
            {
                Id = form.Id,
                Guid = form.Guid,
                Definition = form.Definition,
                IdUser = form.IdUser,
                UsersToShareWith = form.UsersToShareWith.ToList(),
                GroupsToShareWith = form.GroupsToShareWith.ToList(),
                Editable = form.IdUser == readerId,
                DataForNoMigrated = form.DataForNoMigrated
            };
        }
    }
}
