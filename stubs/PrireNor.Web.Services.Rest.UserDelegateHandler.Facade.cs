// Stand-in for the missing product library PrireNor.Web.Services.Rest.UserDelegateHandler.Facade: the
// users' delegations (list, create for one or many processes, update, delete), kept in memory and
// checked against the user directory and the processes of the seed data.
using System;
using System.Collections.Generic;
using System.Linq;
using PrireNor.Organization.Users;
using PrireNor.Web.Interfaces.UsersDelegate.Model;
using PrireNor.Web.Services.Rest.UserDelegateHandler.Model.ValueObject;
using Prirenor.Injection.Attributes;
using Prirenor.Interfaces.UserDelegate;

namespace PrireNor.Web.Services.Rest.UserDelegateHandler.Facade
{
    public partial interface IUserDelegatesHandlerFacade
    {
        UserDelegatesPageInfo GetListUserDelegates(int idUser, PaginationInfo pagInfo, string orderType, string orderField);
        List<ErrorMessageVO> InsertUserDelegates(int idUser, int idDelegate, int idProcess, DateTime start, DateTime end, int enableSub);
        List<ErrorMessageVO> InsertUserMultiplesDelegates(int idUser, int idDelegate, string[] idsProcess, DateTime start, DateTime end, int enableSub);
        List<ErrorMessageVO> UpdateUserDelegates(int idDelegation, DateTime end, int enableSub);
        bool DeleteUserDelegates(int idDelegation);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class UserDelegatesHandlerFacade : IUserDelegatesHandlerFacade
    {
        private static readonly List<UserDelegateInfo> _delegations = new List<UserDelegateInfo>();
        private static int _lastId;

        /// <summary>A snapshot of every delegation.</summary>
        public static List<UserDelegateInfo> All
        {
            get { lock (_delegations) { return _delegations.ToList(); } }
        }

        private static string ProcessName(int idProcess)
        {
            if (idProcess <= 0)
            {
                return "All processes";
            }
            return Stubs.ProcessEngine.FindProcess(idProcess)?.DisplayName;
        }

        public UserDelegatesPageInfo GetListUserDelegates(int idUser, PaginationInfo pagInfo, string orderType, string orderField)
        {
            pagInfo = pagInfo ?? new PaginationInfo();
            IEnumerable<UserDelegateInfo> list = All.Where(d => d.IdUser == idUser);
            Func<UserDelegateInfo, object> key;
            switch ((orderField ?? string.Empty).ToLowerInvariant())
            {
                case "username": case "delegatedname": key = d => d.UserDelegateFullName; break;
                case "iduser": case "iddelegate": key = d => d.IdDelegate; break;
                case "processname": key = d => d.ProcessName; break;
                case "enddate": key = d => d.EndDate; break;
                default: key = d => d.StartDate; break;
            }
            list = string.Equals(orderType, "ASC", StringComparison.OrdinalIgnoreCase) ? list.OrderBy(key).ThenBy(d => d.IdBaDelegate) : list.OrderByDescending(key).ThenByDescending(d => d.IdBaDelegate);
            var all = list.ToList();
            pagInfo.SetTotal(all.Count);
            return new UserDelegatesPageInfo { Data = all.Skip(pagInfo.Skip).Take(pagInfo.PageSize).ToList(), PagInfo = pagInfo };
        }

        private static List<ErrorMessageVO> Validate(int idUser, int idDelegate, int idProcess, DateTime start, DateTime end, int ignoreId)
        {
            var errors = new List<ErrorMessageVO>();
            if (UserDirectory.Find(idUser) == null)
            {
                errors.Add(new ErrorMessageVO(UserDelegateError.UserNotFound.ToString(), idUser.ToString()));
            }
            if (UserDirectory.Find(idDelegate) == null)
            {
                errors.Add(new ErrorMessageVO(UserDelegateError.DelegateNotFound.ToString(), idDelegate.ToString()));
            }
            if (idUser == idDelegate)
            {
                errors.Add(new ErrorMessageVO(UserDelegateError.SameUser.ToString(), idDelegate.ToString()));
            }
            if (idProcess > 0 && Stubs.ProcessEngine.FindProcess(idProcess) == null)
            {
                errors.Add(new ErrorMessageVO(UserDelegateError.ProcessNotFound.ToString(), idProcess.ToString()));
            }
            if (end < start)
            {
                errors.Add(new ErrorMessageVO(UserDelegateError.InvalidDates.ToString(), start.ToString("MM/dd/yyyy") + " - " + end.ToString("MM/dd/yyyy")));
            }
            var overlap = All.FirstOrDefault(d => d.IdBaDelegate != ignoreId && d.IdUser == idUser
                && (d.IdProcess == idProcess || d.IdProcess <= 0 || idProcess <= 0)
                && d.StartDate.Date <= end.Date && start.Date <= d.EndDate.Date);
            if (overlap != null)
            {
                errors.Add(new ErrorMessageVO(UserDelegateError.Overlap.ToString(), overlap.ProcessName));
            }
            return errors;
        }

        public List<ErrorMessageVO> InsertUserDelegates(int idUser, int idDelegate, int idProcess, DateTime start, DateTime end, int enableSub)
        {
            lock (_delegations)
            {
                var errors = Validate(idUser, idDelegate, idProcess, start, end, 0);
                if (errors.Count == 0)
                {
                    _delegations.Add(new UserDelegateInfo
                    {
                        IdBaDelegate = ++_lastId,
                        IdUser = idUser,
                        IdDelegate = idDelegate,
                        IdProcess = idProcess,
                        UserFullName = UserDirectory.Find(idUser).FullName,
                        UserDelegateFullName = UserDirectory.Find(idDelegate).FullName,
                        ProcessName = ProcessName(idProcess),
                        StartDate = start,
                        EndDate = end,
                        EnableSubDelegate = enableSub != 0
                    });
                }
                return errors;
            }
        }

        public List<ErrorMessageVO> InsertUserMultiplesDelegates(int idUser, int idDelegate, string[] idsProcess, DateTime start, DateTime end, int enableSub)
        {
            var errors = new List<ErrorMessageVO>();
            foreach (var text in idsProcess ?? new string[0])
            {
                int idProcess;
                if (!int.TryParse((text ?? string.Empty).Trim(), out idProcess))
                {
                    errors.Add(new ErrorMessageVO(UserDelegateError.ProcessNotFound.ToString(), text));
                    continue;
                }
                errors.AddRange(InsertUserDelegates(idUser, idDelegate, idProcess, start, end, enableSub));
            }
            return errors;
        }

        public List<ErrorMessageVO> UpdateUserDelegates(int idDelegation, DateTime end, int enableSub)
        {
            lock (_delegations)
            {
                var delegation = _delegations.FirstOrDefault(d => d.IdBaDelegate == idDelegation);
                if (delegation == null)
                {
                    return new List<ErrorMessageVO> { new ErrorMessageVO(UserDelegateError.DelegationNotFound.ToString(), idDelegation.ToString()) };
                }
                var errors = Validate(delegation.IdUser, delegation.IdDelegate, delegation.IdProcess, delegation.StartDate, end, idDelegation);
                if (errors.Count == 0)
                {
                    delegation.EndDate = end;
                    delegation.EnableSubDelegate = enableSub != 0;
                }
                return errors;
            }
        }

        public bool DeleteUserDelegates(int idDelegation)
        {
            lock (_delegations)
            {
                return _delegations.RemoveAll(d => d.IdBaDelegate == idDelegation) > 0;
            }
        }
    }
}
