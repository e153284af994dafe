// Stand-in for the missing product library PrireNor.Web.Interfaces.PersonalInformation: a user's
// personal-information report (a JSON file of what the stand-ins keep about the user: directory data,
// cases, delegations, favorites) and the erasure of that data (anonymization).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PrireNor.Defs;
using PrireNor.Organization.Users;
using Prirenor.Injection.Attributes;

namespace PrireNor.Web.Interfaces.PersonalInformation
{
    /// <summary>A generated report: its file name and bytes.</summary>
    public partial class PersonalInformationReport
    {
        public string FileName { get; set; }
        public byte[] PersonalInformationFile { get; set; }
    }

    /// <summary>The outcome of an erasure.</summary>
    public partial class PersonalInformationDeletion
    {
        public bool Deleted { get; set; }
        public int IdUser { get; set; }
        public string Message { get; set; }
    }

    public partial interface IPersonalInformationFacade
    {
        PersonalInformationReport GenerateRepor(string idUser, ICredential credential);
        PersonalInformationDeletion DeletePersonalInformation(string idUser, ICredential credential);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class PersonalInformationFacade : IPersonalInformationFacade
    {
        /// <summary>The user of an id given as a number, a GUID or domain\login.</summary>
        public static UserRecord FindUser(string idUser)
        {
            int id;
            Guid guid;
            var text = (idUser ?? string.Empty).Trim();
            return int.TryParse(text, out id) ? UserDirectory.Find(id)
                : Guid.TryParse(text, out guid) ? UserDirectory.Find(guid)
                : UserDirectory.Find(null, text);
        }

        private static bool IsAdmin(ICredential credential)
        {
            var caller = credential == null ? null : UserDirectory.Find(credential.UserId);
            return caller != null && (caller.Id == 1 || caller.Roles.Contains("Admin", StringComparer.OrdinalIgnoreCase));
        }

        /// <summary>The report of the user; only the user or an administrator may have it.</summary>
        public PersonalInformationReport GenerateRepor(string idUser, ICredential credential)
        {
            var user = FindUser(idUser);
            if (user == null)
            {
                throw new KeyNotFoundException("The user " + idUser + " does not exist.");
            }
            if (credential == null || (credential.UserId != user.Id && !IsAdmin(credential)))
            {
                throw new UnauthorizedAccessException("Only the user or an administrator may have the user's personal information.");
            }
            var cases = Stubs.ProcessEngine.Cases().Where(c => Stubs.ProcessEngine.IsParticipant(c, user.Id)).ToList();
            var report = new JObject
            {
                ["generated"] = DateTime.Now,
                ["user"] = new JObject
                {
                    ["id"] = user.Id,
                    ["guid"] = user.Guid.ToString(),
                    ["domain"] = user.Domain,
                    ["userName"] = user.Login,
                    ["fullName"] = user.FullName,
                    ["email"] = user.Email,
                    ["culture"] = user.Culture,
                    ["timeZone"] = user.TimeZone,
                    ["enabled"] = user.Enabled,
                    ["roles"] = new JArray(user.Roles),
                    ["groups"] = new JArray(user.Groups)
                },
                ["casesCreated"] = new JArray(cases.Where(c => c.CreatorId == user.Id).Select(c => c.Id)),
                ["casesAssigned"] = new JArray(cases.Where(c => c.WorkItems.Any(w => w.AssigneeId == user.Id)).Select(c => c.Id)),
                ["delegations"] = JArray.FromObject(PrireNor.Web.Services.Rest.UserDelegateHandler.Facade.UserDelegatesHandlerFacade.All
                    .Where(d => d.IdUser == user.Id || d.IdDelegate == user.Id)),
                ["favorites"] = JArray.FromObject(PrireNor.Web.Services.Rest.FavoritesHandler.Facade.FavoritesHandlerFacade.Of(user.Id)
                    .Select(f => new { f.Id, Type = f.Type.ToString(), f.ObjectReference, f.Created }))
            };
            return new PersonalInformationReport
            {
                FileName = "PersonalInformation_" + user.Login + ".json",
                PersonalInformationFile = Encoding.UTF8.GetBytes(report.ToString(Formatting.Indented))
            };
        }

        /// <summary>Anonymizes the user (name, mail, picture) and removes its favorites; an administrator's operation.</summary>
        public PersonalInformationDeletion DeletePersonalInformation(string idUser, ICredential credential)
        {
            var user = FindUser(idUser);
            if (user == null)
            {
                return new PersonalInformationDeletion { Deleted = false, Message = "The user " + idUser + " does not exist." };
            }
            if (!IsAdmin(credential))
            {
                return new PersonalInformationDeletion { Deleted = false, IdUser = user.Id, Message = "Only an administrator may delete personal information." };
            }
            UserDirectory.Update(user.Id, u =>
            {
                u.FullName = "Anonymous user " + u.Id;
                u.Email = null;
                u.Picture = null;
            });
            foreach (var favorite in PrireNor.Web.Services.Rest.FavoritesHandler.Facade.FavoritesHandlerFacade.Of(user.Id))
            {
                new PrireNor.Web.Services.Rest.FavoritesHandler.Facade.FavoritesHandlerFacade().DeleteFavorite(favorite.Id);
            }
            UserDirectory.Log(user.Id, credential.UserId, "DeletePersonalInformation", "The user's personal information was deleted.");
            return new PersonalInformationDeletion { Deleted = true, IdUser = user.Id, Message = "The personal information was deleted." };
        }
    }
}
