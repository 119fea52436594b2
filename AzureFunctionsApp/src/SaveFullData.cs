/*
 * Azure Function that parses each event from the fullmoments hub and returns a FullDataRecord for
 * the FullMoments table binding, calling no model.
 */
using Microsoft.Azure.WebJobs;
using Microsoft.Azure.WebJobs.Extensions.EventHubs;
using Microsoft.Azure.WebJobs.Extensions.Storage;
using Microsoft.Extensions.Logging;

namespace AzureFunctionsApp
{
    public static class SaveFullData
    {
        [FunctionName("SaveFullData")]
        [return: Table("FullMoments", Connection = "AzureTablesDataStore")]
        public static FullDataRecord Run(
            [EventHubTrigger("fullmoments", Connection = "StoreInputModelEvtHub")] string message,
            ILogger log)
        {
            log.LogInformation("Got message: " + message);

            // A message missing any expected key throws here, and nothing is stored.
            InputDataParser input = new InputDataParser(message);

            return new FullDataRecord(input.Payload, input.Timestamp, input.Origin);
        }
    }
}
