// Stand-in for the missing product library PrireNor.Web.Services.Rest.UtilHandler.Facade: utilities of
// the REST layer: string encryption, random passwords, the status of long operations (seed
// "operations"), mail (kept in an in-memory outbox; nothing leaves the process) and the mobile
// app versions (seed "mobileUpdates").
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;
using Prirenor.Injection.Attributes;
using PrireNor.Commons;
using PrireNor.Web.Interfaces.Operations;
using PrireNor.Web.Interfaces.Operations.Model;
using PrireNor.Web.Services.Rest.UserHandler.Model.ValueObject;

namespace PrireNor.Web.Services.Rest.UtilHandler.Facade
{
    public partial interface IUtilHandlerFacade
    {
        string EncriptString(string text);

        string GenerateRandomPassword();

        /// <summary>The latest operation of a kind, or null when there is none.</summary>
        OperationStatusVO GetOperation(OperationType operationType);

        bool SendEmail(EmailAuthenticationData emailData);

        /// <summary>The latest mobile app versions: of one device ("android", "ios"), or of all when empty.</summary>
        Dictionary<string, string> GetMobileUpdates(string device);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class UtilHandlerFacade : IUtilHandlerFacade
    {
        private const string Upper = "ABCDEFGHJKLMNPQRSTUVWXYZ";
        private const string Lower = "abcdefghijkmnopqrstuvwxyz";
        private const string Digits = "23456789";
        private const string Symbols = "!@#$%*-_+=?";
        private static readonly List<EmailAuthenticationData> _outbox = new List<EmailAuthenticationData>();
        private readonly IOperationFacade _operationFacade;

        public UtilHandlerFacade(IOperationFacade operationFacade)
        {
            _operationFacade = operationFacade;
        }

        /// <summary>The mails sent, in order.</summary>
        public static List<EmailAuthenticationData> Outbox
        {
            get { lock (_outbox) { return _outbox.ToList(); } }
        }

        public string EncriptString(string text) => Encryption.EncryptString(text);

        public string GenerateRandomPassword()
        {
            var all = Upper + Lower + Digits + Symbols;
            using (var random = RandomNumberGenerator.Create())
            {
                Func<int, int> next = max =>
                {
                    var bytes = new byte[4];
                    random.GetBytes(bytes);
                    return (int)(BitConverter.ToUInt32(bytes, 0) % (uint)max);
                };
                Func<string, char> pick = set => set[next(set.Length)];
                var chars = new List<char> { pick(Upper), pick(Lower), pick(Digits), pick(Symbols) };
                while (chars.Count < 12) chars.Add(pick(all));
                // Shuffle so the required classes are not always first.
                for (int i = chars.Count - 1; i > 0; i--)
                {
                    int j = next(i + 1);
                    var t = chars[i]; chars[i] = chars[j]; chars[j] = t;
                }
                return new string(chars.ToArray());
            }
        }

        public OperationStatusVO GetOperation(OperationType operationType)
        {
            var statusById = (_operationFacade as OperationFacade)?.Status;
            var seed = Stubs.SeedData.Array("operations").OfType<JObject>()
                .Where(o => string.Equals((string)o["kind"], operationType.ToString(), StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(o => (int)o["id"]).FirstOrDefault();
            if (seed == null) return null;
            var id = (int)seed["id"];
            string status = (string)seed["status"];
            if (statusById != null)
            {
                lock (statusById)
                {
                    if (statusById.TryGetValue(id, out var current)) status = current;
                }
            }
            return new OperationStatusVO { Id = id, Type = operationType, Status = status };
        }

        public bool SendEmail(EmailAuthenticationData emailData)
        {
            if (emailData == null || string.IsNullOrWhiteSpace(emailData.EmailTo)) return false;
            try
            {
                foreach (var address in emailData.EmailTo.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    new MailAddress(address.Trim());
                }
            }
            catch (FormatException)
            {
                return false;
            }
            emailData.Sent = DateTime.Now;
            lock (_outbox)
            {
                _outbox.Add(emailData);
            }
            return true;
        }

        public Dictionary<string, string> GetMobileUpdates(string device)
        {
            var result = new Dictionary<string, string>();
            var updates = Stubs.SeedData.Root["mobileUpdates"] as JObject ?? new JObject();
            foreach (var entry in updates.Properties())
            {
                if (!string.IsNullOrEmpty(device) && !string.Equals(entry.Name, device, StringComparison.OrdinalIgnoreCase)) continue;
                var info = entry.Value as JObject ?? new JObject();
                foreach (var value in info.Properties())
                {
                    result[string.IsNullOrEmpty(device) ? entry.Name + "." + value.Name : value.Name] = (string)value.Value;
                }
            }
            return result;
        }
    }
}
