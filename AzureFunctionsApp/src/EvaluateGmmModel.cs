/*
 * Azure Function that takes each reduced-moments event, sends its data to the model web API named
 * by GMM_MODEL_WEBAPI_URL, and returns a record that the output binding stores in the
 * EvaluatedDataGmm table. It listens on the same hub as EvaluateModel.
 */
using System;
using Microsoft.Azure.WebJobs;
using Microsoft.Azure.WebJobs.Extensions.EventHubs;
using Microsoft.Azure.WebJobs.Extensions.Storage;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace AzureFunctionsApp
{
    public static class EvaluateGmmModel
    {
        [FunctionName("EvaluateGmmModel")]
        [return: Table("EvaluatedDataGmm", Connection = "AzureTablesDataStore")]
        public static EvaluatedDataRecord Run(
            [EventHubTrigger("reducedmoments", Connection = "EvaluateModelEvtHub")] string message,
            ILogger log)
        {
            log.LogInformation("Got message: " + message);

            // The constructor parses the message and finishes the HTTP call, so Response and the
            // other fields are ready once it returns.
            ModelRequest request = new ModelRequest(message, Environment.GetEnvironmentVariable("GMM_MODEL_WEBAPI_URL"), log);
            ModelResponse response = request.Response;
            log.LogInformation($"Got response: {response}");

            return new EvaluatedDataRecord(response.Label, response.Confidence, request.InputData, request.Timestamp, request.Origin);
        }
    }
}
