// Stand-in for the missing product library PrireNor.Web.Services.Rest.SmartFoldersHandler.Facade: the
// users' smart folders (seed data "smartFolders"), listed per user and removed in memory.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using PrireNor.Defs;
using PrireNor.Organization.Users;
using PrireNor.Web.Services.Rest.SmartFoldersHandler.Model.ValueObject;
using Prirenor.Injection.Attributes;

namespace PrireNor.Web.Services.Rest.SmartFoldersHandler.Facade
{
    public partial interface ISmartFoldersHandlerFacade
    {
        List<SmartFolderVO> GetUserSmartFolders(ICredential credential);

        /// <summary>Removes a smart folder of the user (the signed-in user for an idUser below 1).</summary>
        SmartFoldersRemoveResult RemoveSmartFolder(ICredential credential, int idSmartFolder, int idUser);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class SmartFoldersHandlerFacade : ISmartFoldersHandlerFacade
    {
        private static readonly object _lock = new object();
        private static List<SmartFolderVO> _folders;

        private static List<SmartFolderVO> Folders
        {
            get
            {
                if (_folders == null)
                {
                    _folders = Stubs.SeedData.Array("smartFolders").OfType<JObject>().Select(f => new SmartFolderVO
                    {
                        Id = (int)f["id"],
                        IdUser = (int)f["user"],
                        Name = (string)f["name"],
                        IdWfClass = (int?)f["process"] ?? 0,
                        ProcessName = Stubs.ProcessEngine.FindProcess((int?)f["process"] ?? 0)?.DisplayName,
                        Filter = (string)f["filter"]
                    }).ToList();
                }
                return _folders;
            }
        }

        public List<SmartFolderVO> GetUserSmartFolders(ICredential credential)
        {
            lock (_lock)
            {
                return Folders.Where(f => f.IdUser == (credential?.UserId ?? 0)).OrderBy(f => f.Name).ToList();
            }
        }

        public SmartFoldersRemoveResult RemoveSmartFolder(ICredential credential, int idSmartFolder, int idUser)
        {
            var owner = idUser > 0 ? idUser : credential?.UserId ?? 0;
            var caller = credential == null ? null : UserDirectory.Find(credential.UserId);
            var isAdmin = caller != null && caller.Roles.Contains("Admin", System.StringComparer.OrdinalIgnoreCase);
            lock (_lock)
            {
                var folder = Folders.FirstOrDefault(f => f.Id == idSmartFolder && f.IdUser == owner);
                if (folder == null)
                {
                    return new SmartFoldersRemoveResult { IdSmartFolder = idSmartFolder, Done = false, Message = "The smart folder does not exist." };
                }
                if (owner != (credential?.UserId ?? 0) && !isAdmin)
                {
                    return new SmartFoldersRemoveResult { IdSmartFolder = idSmartFolder, Done = false, Message = "Only its owner or an administrator may remove the smart folder." };
                }
                Folders.Remove(folder);
                return new SmartFoldersRemoveResult { IdSmartFolder = idSmartFolder, Done = true, Message = "The smart folder was removed." };
            }
        }
    }
}

namespace PrireNor.Web.Services.Rest.SmartFoldersHandler.Facade
{
    using System.Collections.Generic;
    using System.Linq;
    using PrireNor.Web.Services.Rest.SmartFoldersHandler.Model.ValueObject;

    public partial class SmartFoldersHandlerFacade
    {
        /// <summary>Copies of every user's smart folders (for the work portal's pages).</summary>
        public static List<SmartFolderVO> AllSmartFolders()
        {
            lock (_lock)
            {
                return Folders.Select(f => new SmartFolderVO { Id = f.Id, IdUser = f.IdUser, Name = f.Name, IdWfClass = f.IdWfClass, ProcessName = f.ProcessName, Filter = f.Filter, Months = f.Months, Days = f.Days }).ToList();
            }
        }

        /// <summary>Adds the folder (Id below 1: the next id) or replaces the folder of its id; returns its id.</summary>
        public static int SaveSmartFolder(SmartFolderVO folder)
        {
            lock (_lock)
            {
                if (folder.Id < 1)
                {
                    folder.Id = Folders.Count == 0 ? 1 : Folders.Max(f => f.Id) + 1;
                }
                folder.ProcessName = Stubs.ProcessEngine.FindProcess(folder.IdWfClass)?.DisplayName;
                Folders.RemoveAll(f => f.Id == folder.Id);
                Folders.Add(folder);
                return folder.Id;
            }
        }
    }
}
