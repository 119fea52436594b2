/*
 * Table row for one model result: the label and confidence, the input moments as text, and the
 * event's time and origin, with fixed partition and unique row keys.
 */
using Microsoft.Azure.WebJobs.Extensions.EventHubs;
using Microsoft.Azure.WebJobs.Extensions.Storage;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace AzureFunctionsApp
{
    public class EvaluatedDataRecord
    {
        public string PartitionKey { get; }

        public string RowKey { get; }

        public DateTimeOffset Timestamp { get; }

        public string Label { get; }

        public double Confidence { get; }

        public string ReducedMoments { get; }

        public string Origin { get; }

        public EvaluatedDataRecord(string label, double confidence, List<double> reducedMoments, DateTime dt, string origin)
        {
            PartitionKey = "kmeans-model";
            // A new GUID per row, so repeated inputs never overwrite each other.
            RowKey = Guid.NewGuid().ToString();
            // Only relabels the kind: a value of 10:00 stays 10:00, now marked UTC.
            Timestamp = DateTime.SpecifyKind(dt, DateTimeKind.Utc);
            Label = label;
            Confidence = confidence;
            string moments = string.Join(", ", reducedMoments);
            // For example, {1.5, 2} becomes "[1.5, 2]", and an empty list becomes "[]".
            ReducedMoments = $"[{moments}]";
            Origin = origin;
        }
    }
}
