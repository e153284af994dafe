// Stand-in for the missing product library PrireNor.Interop.PushNotifications.Contracts: the push
// notification facade. Device registrations are kept in memory; nothing is sent and no connection is
// opened.
using System;
using System.Collections.Generic;
using System.Linq;
using Prirenor.Injection.Attributes;

namespace PrireNor.Interop.PushNotifications.Contracts
{
    public partial interface IRegisterParams
    {
        int UserId { get; }

        string DeviceToken { get; }

        string Provider { get; }

        string RegistrationId { get; }
    }

    public partial interface IRegisterResponse
    {
        bool IsSuccessful { get; }

        string RegistrationId { get; }

        string Message { get; }
    }

    public partial class RegisterResponse : IRegisterResponse
    {
        public bool IsSuccessful { get; set; }

        public string RegistrationId { get; set; }

        public string Message { get; set; }
    }

    public partial interface IRegistrationManager
    {
        IRegisterResponse RegisterDevice(IRegisterParams registerParams);

        IRegisterResponse UnRegisterDevice(IRegisterParams registerParams);

        IRegisterResponse DeleteRegistration(IRegisterParams registerParams);
    }

    public partial interface IPushNotificationFacade
    {
        IRegistrationManager RegistrationManager { get; }
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class PushNotificationFacade : IPushNotificationFacade
    {
        public IRegistrationManager RegistrationManager { get; } = new RegistrationManager();
    }

    /// <summary>A device registered for a user's notifications.</summary>
    public partial class DeviceRegistration
    {
        public string RegistrationId { get; set; }

        public int UserId { get; set; }

        public string DeviceToken { get; set; }

        public string Provider { get; set; }

        public DateTime RegisteredAt { get; set; }
    }

    /// <summary>The device registrations, in memory. Providers: FCM, APNS, WNS.</summary>
    public partial class RegistrationManager : IRegistrationManager
    {
        public static readonly string[] Providers = { "FCM", "APNS", "WNS" };

        private readonly List<DeviceRegistration> _registrations = new List<DeviceRegistration>();

        public List<DeviceRegistration> Registrations
        {
            get { lock (_registrations) { return _registrations.ToList(); } }
        }

        public IRegisterResponse RegisterDevice(IRegisterParams registerParams)
        {
            if (registerParams.UserId <= 0)
            {
                return new RegisterResponse { Message = "No signed-in user." };
            }
            if (string.IsNullOrWhiteSpace(registerParams.DeviceToken))
            {
                return new RegisterResponse { Message = "deviceToken is required." };
            }
            var provider = Providers.FirstOrDefault(p => string.Equals(p, registerParams.Provider, StringComparison.OrdinalIgnoreCase));
            if (provider == null)
            {
                return new RegisterResponse { Message = "Unknown provider '" + registerParams.Provider + "'." };
            }
            lock (_registrations)
            {
                var existing = _registrations.FirstOrDefault(r => r.DeviceToken == registerParams.DeviceToken && r.Provider == provider);
                if (existing == null)
                {
                    existing = new DeviceRegistration { RegistrationId = Guid.NewGuid().ToString("N"), DeviceToken = registerParams.DeviceToken, Provider = provider };
                    _registrations.Add(existing);
                }
                existing.UserId = registerParams.UserId;
                existing.RegisteredAt = DateTime.Now;
                return new RegisterResponse { IsSuccessful = true, RegistrationId = existing.RegistrationId, Message = "Registered" };
            }
        }

        public IRegisterResponse UnRegisterDevice(IRegisterParams registerParams)
        {
            return Remove(registerParams.RegistrationId);
        }

        public IRegisterResponse DeleteRegistration(IRegisterParams registerParams)
        {
            return Remove(registerParams.RegistrationId);
        }

        private IRegisterResponse Remove(string registrationId)
        {
            lock (_registrations)
            {
                var removed = _registrations.RemoveAll(r => r.RegistrationId == registrationId) > 0;
                return new RegisterResponse
                {
                    IsSuccessful = removed,
                    RegistrationId = registrationId,
                    Message = removed ? "Unregistered" : "No registration '" + registrationId + "'."
                };
            }
        }
    }
}
