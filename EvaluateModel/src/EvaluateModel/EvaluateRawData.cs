/*
 * Event Hub function for the reducedmoments hub. It parses each message as JSON, takes the first
 * element of body.data as a string, POSTs that string unchanged as a JSON body to the URL in
 * MODEL_WEBAPI_URL, and only logs the reply.
 */
using System;
using Microsoft.Azure.WebJobs;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using System.Net;
using System.IO;

namespace EvaluateModel
{
    public static class EvaluateRawData
    {
        [FunctionName("EvaluateModel")]
        public static void Run([EventHubTrigger("reducedmoments", Connection = "AzFunEvaluateModel")]string message, ILogger log)
        {
            log.LogInformation("C# Event Hub trigger function processed a message: " + message);
            var data = GetValuesAsString(message);
            log.LogInformation("Got data: " + data);
            var ret = QueryModel(data, Environment.GetEnvironmentVariable("MODEL_WEBAPI_URL"));
            log.LogInformation("Got response: " + ret);
        }

        static string GetValuesAsString(string message)
        {
            JObject json = JObject.Parse(message);
            var values = (JArray)json["body"]["data"];
            // Only the first element counts, so {"body":{"data":["x","y"]}} yields "x". A message
            // without body.data, or with an empty array, throws here and fails the invocation.
            return values.First.Value<string>();
        }
        static string QueryModel(string payload, string url)
        {
            WebRequest request = WebRequest.Create(url);
            request.ContentType = "application/json";
            request.Method = "POST";
            using (var streamWriter = new StreamWriter(request.GetRequestStream()))
            {
                streamWriter.Write(payload);
                streamWriter.Flush();
                streamWriter.Close();
            }
            string ret = string.Empty;

            // A non-success HTTP status makes GetResponse throw WebException, so a reply is read
            // only for a successful call.
            var httpResponse = request.GetResponse();
            using (var streamReader = new StreamReader(httpResponse.GetResponseStream() ?? throw new InvalidOperationException()))
            {
                ret = streamReader.ReadToEnd();
            }
            return ret;
        }
    }
}
