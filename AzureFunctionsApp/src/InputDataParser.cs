/*
 * Reads timestamp, origin and the body.data number array from an event's JSON text. The
 * constructor fills all three properties at once. Each helper parses the whole message again.
 */
using Microsoft.Azure.WebJobs.Extensions.EventHubs;
using Microsoft.Azure.WebJobs.Extensions.Storage;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace AzureFunctionsApp
{
    public class InputDataParser
    {
        private readonly string message;

        public DateTime Timestamp { get; }

        public List<double> Payload { get; }

        public string Origin { get; }

        /// <summary>
        /// Expects a shape like {"timestamp": ..., "origin": "...", "body": {"data": [1, 2.5]}}.
        /// Any parse or conversion error is thrown from here.
        /// </summary>
        public InputDataParser(string message)
        {
            Timestamp = RequestTimestampFromInput(message);
            Payload = RequestPayloadFromInput(message);
            Origin = RequestOriginFromInput(message);
        }

        private string RequestOriginFromInput(string message)
        {
            return JObject.Parse(message)["origin"].Value<string>();
        }

        private DateTime RequestTimestampFromInput(string message)
        {
            return JObject.Parse(message)["timestamp"].Value<DateTime>();
        }

        private List<double> RequestPayloadFromInput(string message)
        {
            JObject parsedMessage = JObject.Parse(message);
            JToken json = parsedMessage["body"]["data"];
            List<double> result = new List<double>();
            // Keeps array order and turns each element into a double, so [1, 2.5] gives 1.0 and
            // 2.5.
            foreach (var item in json)
            {
                result.Add(item.Value<double>());
            }

            return result;
        }
    }
}
