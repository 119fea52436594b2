/*
 * Turns one event into a call to the model web API. All the work runs inside the constructor: it
 * parses the message, sends a blocking JSON POST and reads the reply. Only then does it fill the
 * public fields. A failure anywhere throws from the constructor, so callers never see a
 * half-filled object. The WebRequest is created per instance and used for a single call.
 */
using Microsoft.Azure.WebJobs.Extensions.EventHubs;
using Microsoft.Azure.WebJobs.Extensions.Storage;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace AzureFunctionsApp
{
    public class ModelRequest
    {
        private ILogger log;
        private WebRequest request;

        public List<double> InputData;
        public ModelResponse Response;
        public DateTime Timestamp;
        public string Origin;

        public ModelRequest(string message, string url, ILogger log)
        {
            this.log = log;
            this.request = WebRequest.Create(url);
            request.ContentType = "application/json";
            request.Method = "POST";
            ProcessMessage(message);
        }

        private void ProcessMessage(string message)
        {
            InputDataParser input = new InputDataParser(message);
            List<double> data = input.Payload;
            DateTime timestamp = input.Timestamp;
            string origin = input.Origin;

            string resultFromModel = RequestMessageFromServer(data);

            InputData = data;
            // The fields are assigned only after the server replied, so none of them is set if the
            // request fails.
            Response = ProcessModelOutput(resultFromModel);
            Timestamp = timestamp;
            Origin = origin;
        }

        private string RequestMessageFromServer(List<double> values)
        {
            log.LogInformation($"Connecting to {request.RequestUri}");
            using (StreamWriter writer = new StreamWriter(this.request.GetRequestStream()))
            {
                // The body sent is {"data": [..]} with the moments in input order.
                string jsonMoments = (new JObject(new JProperty("data", values.ToArray()))).ToString();
                log.LogInformation("Sending message " + jsonMoments);
                writer.Write(jsonMoments);
                writer.Flush();
                writer.Close();
            }

            string message = string.Empty;
            // GetResponse blocks until the server answers; a null stream becomes an
            // InvalidOperationException.
            using (StreamReader reader = new StreamReader(this.request.GetResponse().GetResponseStream() ??
                    throw new InvalidOperationException()))
            {
                message = reader.ReadToEnd();
            }

            return message;
        }

        private ModelResponse ProcessModelOutput(string message)
        {
            log.LogInformation("Server response: " + message);
            JObject json = JObject.Parse(message);
            // The reply must be JSON with "label" and "confidence" keys, for example {"label":
            // "a", "confidence": 0.9}.
            return new ModelResponse(json["label"].ToObject<string>(), json["confidence"].ToObject<double>());
        }
    }
}
