// Stand-in for the missing product library PrireNor.Authentication.Authenticator.MFA: second-factor
// codes. A password sign-in with appSetting MFAEnabled = true leaves a pending session; SendVerify
// gives it a 6-digit code "sent" to the user's e-mail. Nothing is sent: the message is kept in
// MFAService.Outbox (no network).
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Web;
using PrireNor.Authentication.Authenticator.MFA.Model;
using PrireNor.Authentication.Service;
using PrireNor.Organization.Users;
using Prirenor.Injection.Attributes;

namespace PrireNor.Authentication.Authenticator.MFA
{
    public partial interface IMFAService
    {
        SendMessageResponse SendVerify(string providerType, HttpContext context);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class MFAService : IMFAService
    {
        /// <summary>The codes that would have been sent: destination and code.</summary>
        public static readonly List<KeyValuePair<string, string>> Outbox = new List<KeyValuePair<string, string>>();

        public SendMessageResponse SendVerify(string providerType, HttpContext context)
        {
            var provider = string.IsNullOrEmpty(providerType) ? "email" : providerType.ToLowerInvariant();
            var session = AuthenticationService.CurrentSession(context);
            if (session == null || !session.PendingMfa)
            {
                return new SendMessageResponse { Sent = false, ProviderType = provider, Error = "invalid_session", Message = "No sign-in is waiting for a verification code." };
            }
            if (provider != "email")
            {
                return new SendMessageResponse { Sent = false, ProviderType = provider, Error = "unsupported_provider", Message = "Only the email provider is available." };
            }
            var user = UserDirectory.Find(session.UserId);
            if (user == null || string.IsNullOrEmpty(user.Email))
            {
                return new SendMessageResponse { Sent = false, ProviderType = provider, Error = "no_destination", Message = "The user has no e-mail address." };
            }
            var bytes = new byte[4];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }
            session.MfaCode = (BitConverter.ToUInt32(bytes, 0) % 1000000).ToString("D6");
            lock (Outbox)
            {
                Outbox.Add(new KeyValuePair<string, string>(user.Email, session.MfaCode));
            }
            var at = user.Email.IndexOf('@');
            var masked = at > 1 ? user.Email.Substring(0, 1) + new string('*', at - 1) + user.Email.Substring(at) : user.Email;
            return new SendMessageResponse { Sent = true, ProviderType = provider, Destination = masked, Message = "A verification code was sent to " + masked + "." };
        }
    }
}
