/*
 * Table row for the full moments of one event, built the same way as EvaluatedDataRecord but
 * without a model result.
 */
using Microsoft.Azure.WebJobs.Extensions.EventHubs;
using Microsoft.Azure.WebJobs.Extensions.Storage;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace AzureFunctionsApp
{
    public class FullDataRecord
    {
        public string PartitionKey { get; }

        public string RowKey { get; }

        public DateTimeOffset Timestamp { get; }

        public string FullMoments { get; }

        public string Origin { get; }

        public FullDataRecord(List<double> fullMoments, DateTime dt, string origin)
        {
            // Every row shares this one partition.
            PartitionKey = "kmeans-model";
            RowKey = Guid.NewGuid().ToString();
            Timestamp = DateTime.SpecifyKind(dt, DateTimeKind.Utc);
            string moments = string.Join(", ", fullMoments);
            // For example, {0.1, 3} is stored as "[0.1, 3]".
            FullMoments = $"[{moments}]";
            Origin = origin;
        }
    }
}
