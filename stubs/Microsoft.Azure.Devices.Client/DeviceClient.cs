/*
 * Stand-in for the IoT hub's device client (Microsoft.Azure.Devices.Client is not served here).
 * It reads HostName, DeviceId and SharedAccessKey from the connection string and plays the hub's
 * part for the events it is sent: each one is recorded, body and properties, as one JSON line in
 * iothub-events.jsonl under the working folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.Azure.Devices.Client
{
    public enum TransportType
    {
        Mqtt
    }

    public class Message
    {
        internal byte[] Body { get; }

        public IDictionary<string, string> Properties { get; } = new Dictionary<string, string>();

        public Message(byte[] byteArray)
        {
            Body = byteArray;
        }
    }

    public class DeviceClient
    {
        /// <summary>
        /// The file, under the working folder, that holds every event the hub received.
        /// </summary>
        public const string EventsFile = "iothub-events.jsonl";

        private static readonly object eventsLock = new object();

        private readonly string hostName;
        private readonly string deviceId;

        public string ProductInfo { get; set; }

        private DeviceClient(string hostName, string deviceId)
        {
            this.hostName = hostName;
            this.deviceId = deviceId;
        }

        /// <summary>
        /// Splits "Key=Value;Key=Value" into its parts; a value may itself hold '='.
        /// </summary>
        internal static Dictionary<string, string> ParseConnectionString(string connectionString, params string[] required)
        {
            var parts = connectionString.Split(';', StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split('=', 2))
                .ToDictionary(p => p[0].Trim(), p => p.Length > 1 ? p[1].Trim() : "");
            foreach (var key in required)
            {
                if (!parts.TryGetValue(key, out var value) || value == "")
                    throw new FormatException($"The connection string has no {key}.");
            }
            return parts;
        }

        public static DeviceClient CreateFromConnectionString(string connectionString, TransportType transportType)
        {
            var parts = ParseConnectionString(connectionString, "HostName", "DeviceId", "SharedAccessKey");
            return new DeviceClient(parts["HostName"], parts["DeviceId"]);
        }

        public Task SendEventBatchAsync(IEnumerable<Message> messages)
        {
            var batch = messages.ToList();
            return Task.Run(() =>
            {
                var lines = new StringBuilder();
                foreach (var message in batch)
                {
                    var text = Encoding.UTF8.GetString(message.Body);
                    JToken body;
                    try
                    {
                        body = JToken.Parse(text);
                    }
                    catch (JsonReaderException)
                    {
                        body = text;
                    }
                    var recorded = new JObject
                    {
                        ["hostName"] = hostName,
                        ["deviceId"] = deviceId,
                        ["enqueuedTime"] = DateTime.UtcNow,
                        ["properties"] = JObject.FromObject(message.Properties),
                        ["body"] = body
                    };
                    lines.Append(recorded.ToString(Formatting.None)).Append('\n');
                }
                lock (eventsLock)
                {
                    File.AppendAllText(EventsFile, lines.ToString());
                }
            });
        }
    }
}
