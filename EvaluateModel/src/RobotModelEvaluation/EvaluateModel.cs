/*
 * Forwards the numeric data in each Event Hub message to a model web API and logs the label and
 * confidence it returns. The triggered function builds a fresh ModelRequest per message, which
 * reads the endpoint URL from the MODEL_WEBAPI_URL environment variable and sets up a JSON POST.
 * ProcessMessage then takes body.data as doubles, posts them as a "data" array, reads the whole
 * response body, and parses its label and confidence into a ModelResponse.
 */
using System;
using System.IO;
using System.Net;
using System.Collections.Generic;
using Microsoft.Azure.WebJobs;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using static Newtonsoft.Json.Linq.Extensions;

namespace RobotModelEvaluation
{
    public static class EvaluateModel
    {
        [FunctionName("EvaluateModel")]
        public static void Run(
            [EventHubTrigger("reducedmoments", Connection = "AzFunEvaluateModel")] string message,
            ILogger log)
        {
            log.LogInformation("Got message: " + message);
            // A WebRequest can be sent only once, so each message needs its own ModelRequest.
            var modelRequest = new ModelRequest(log);
            var result = modelRequest.ProcessMessage(message);
            log.LogInformation($"Got response: {result}");
        }

        private class ModelRequest
        {
            private ILogger log;
            private WebRequest request;
            private WebResponse response;

            public ModelRequest(ILogger log) {
                this.log = log;
                var modelUrl = System.Environment.GetEnvironmentVariable("MODEL_WEBAPI_URL");

                request = WebRequest.Create(modelUrl);
                request.ContentType = "application/json";
                request.Method = "POST";
            }

            public ModelResponse ProcessMessage(string message)
            {
                var requestPayload = RequestPayloadFromInput(message);
                var responseMessage = RequestMessageFromServer(requestPayload);
                return ProcessModelOutput(responseMessage);
            }

            private List<double> RequestPayloadFromInput(string message) {
                var messageObject = JObject.Parse(message);
                // The input is expected to hold a body object with a data array whose elements
                // convert to double, so data [1, "2.5"] yields 1.0 and 2.5.
                var inputData = messageObject["body"]["data"];
                var outputData = new List<double>();
                foreach (var value in inputData) {
                    outputData.Add(value.Value<double>());
                }

                return outputData;
            }

            private string RequestMessageFromServer(List<double> values) {
                log.LogInformation($"Connecting to {request.RequestUri}");
                // The body must be fully written and the stream closed before GetResponse, which
                // sends the request and waits for the reply.
                using (var writer = new StreamWriter(request.GetRequestStream())) {
                    var json = new JObject(
                        new JProperty("data", values.ToArray())
                    ).ToString();
                    
                    log.LogInformation("Sending message " + json);

                    writer.Write(json);
                    writer.Flush();
                    writer.Close();
                }

                var responseMessage = String.Empty;
                // A missing response stream raises InvalidOperationException rather than handing
                // null to StreamReader.
                using (var reader = new StreamReader(request.GetResponse().GetResponseStream() ?? throw new InvalidOperationException())) {
                    responseMessage = reader.ReadToEnd();
                }

                return responseMessage;
            }

            private ModelResponse ProcessModelOutput(string message) {
                log.LogInformation("Server response: " + message);
                var messageObject = JObject.Parse(message);
                // The server reply is expected to be a JSON object with a string "label" and a
                // numeric "confidence", such as {"label": "ok", "confidence": 0.92}.
                return new ModelResponse(messageObject["label"].ToObject<string>(), messageObject["confidence"].ToObject<double>());
            }
        }

        public class ModelResponse {
            public string Label { get; }
            public double Confidence { get; }

            public ModelResponse(string label, double confidence) {
                Label = label;
                Confidence = confidence;
            }

            public override string ToString()
            {
                // Run logs the response through this text via string interpolation.
                return $"Data seems to be {Label} with confidence {Confidence}";
            }
        }
    }
}
