/*
 * Stand-in for the IoT hub's device registry (Microsoft.Azure.Devices is not served here). Each
 * hub, named by the HostName of the connection string, keeps its devices for the life of the
 * process. Adding a new device gives it a generated key; adding one that exists fails with
 * DeviceAlreadyExistsException; getting a device returns the registered one, or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Microsoft.Azure.Devices.Common.Exceptions;

namespace Microsoft.Azure.Devices
{
    public enum DeviceStatus
    {
        Enabled
    }

    public class SymmetricKey
    {
        public string PrimaryKey { get; set; }
    }

    public class AuthenticationMechanism
    {
        public SymmetricKey SymmetricKey { get; set; }
    }

    public class Device
    {
        public string Id { get; }

        public DeviceStatus Status { get; set; } = DeviceStatus.Enabled;

        public AuthenticationMechanism Authentication { get; set; }

        public Device(string id)
        {
            Id = id;
        }
    }

    public class RegistryManager : IDisposable
    {
        private static readonly Dictionary<string, Dictionary<string, Device>> hubs =
            new Dictionary<string, Dictionary<string, Device>>();

        private readonly Dictionary<string, Device> devices;

        private RegistryManager(Dictionary<string, Device> devices)
        {
            this.devices = devices;
        }

        public static RegistryManager CreateFromConnectionString(string connectionString)
        {
            // This stub checks only HostName. The library's connection string builder also
            // requires SharedAccessKeyName and SharedAccessKey and rejects a string without them.
            var hostName = connectionString.Split(';')
                .Select(p => p.Split('=', 2))
                .FirstOrDefault(p => p[0].Trim() == "HostName" && p.Length > 1)?[1].Trim();
            if (string.IsNullOrEmpty(hostName))
                throw new FormatException("The connection string has no HostName.");

            lock (hubs)
            {
                if (!hubs.TryGetValue(hostName, out var devices))
                {
                    devices = new Dictionary<string, Device>();
                    hubs.Add(hostName, devices);
                }
                return new RegistryManager(devices);
            }
        }

        public Task<Device> AddDeviceAsync(Device device)
        {
            return Task.Run(() =>
            {
                lock (devices)
                {
                    if (devices.ContainsKey(device.Id))
                        throw new DeviceAlreadyExistsException(device.Id);

                    device.Authentication ??= new AuthenticationMechanism();
                    device.Authentication.SymmetricKey ??= new SymmetricKey
                    {
                        PrimaryKey = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32))
                    };
                    devices.Add(device.Id, device);
                    return device;
                }
            });
        }

        // The registry holds no connection to close.
        public void Dispose()
        {
        }

        public Task<Device> GetDeviceAsync(string deviceId)
        {
            return Task.Run(() =>
            {
                lock (devices)
                {
                    return devices.TryGetValue(deviceId, out var device) ? device : null;
                }
            });
        }
    }
}

namespace Microsoft.Azure.Devices.Common.Exceptions
{
    public class DeviceAlreadyExistsException : Exception
    {
        public DeviceAlreadyExistsException(string deviceId) : base($"Device {deviceId} already exists.")
        {
        }
    }
}
