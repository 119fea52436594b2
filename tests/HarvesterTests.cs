/*
 * Covers the harvester side: the full pipeline started by HarvesterFactory, the scaler and
 * feature-agglomeration reduction on their own, and AzureConnector's key lookup, concurrent
 * sending and shutdown. Sent messages show up in DeviceClient.EventsFile, a file of
 * newline-separated JSON events that the tests poll. Events are filtered by deviceId, so events
 * that other tests write to the same file are not counted. Polling waits 100 ms per step for at
 * most 100 steps, about ten seconds, before asserting.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using AzureModule;
using FactoryModule;
using HarvesterCore;
using Microsoft.Azure.Devices.Client;
using Newtonsoft.Json.Linq;
using RobotDiagnosticsModule;
using Xunit;

namespace Tests
{
    public class HarvesterTests
    {
        /// <summary>
        /// MinBatchSize 1 and a 50 ms Period let records go out almost as soon as they arrive; a
        /// null key is passed only where AzureConnectorKeyLister is to fetch one.
        /// </summary>
        private static AzureSetupProperties Properties(string device, string key) => new AzureSetupProperties
        {
            DevName = device,
            IotDeviceKey = key,
            IotHubConn = "HostName=test-hub;SharedAccessKeyName=iothubowner;SharedAccessKey=c2VjcmV0",
            MinBatchSize = 1,
            Period = TimeSpan.FromMilliseconds(50),
            Timeout = TimeSpan.FromSeconds(1)
        };

        /// <summary>
        /// Recomputes the reduced vector from the shipped config files: moment i becomes (m -
        /// mean[i]) / scale[i], then the scaled values are grouped by their cluster index and each
        /// group is averaged, in cluster order 0 to max.
        /// </summary>
        private static double[] ReducedByShippedFiles(double[] moments)
        {
            var scaler = JObject.Parse(File.ReadAllText("RobotDiagnosticsModule/config/scaler_coeffs.json"));
            // Cluster labels are stored as JSON strings, so each one is parsed to an int.
            var clusters = JArray.Parse(File.ReadAllText("RobotDiagnosticsModule/config/fa_coeffs.json")).Select(c => int.Parse((string) c)).ToArray();
            var scaled = moments.Select((m, i) => (m - (double) scaler["mean"][i]) / (double) scaler["scale"][i]).ToArray();
            return Enumerable.Range(0, clusters.Max() + 1)
                .Select(c => scaled.Where((v, i) => clusters[i] == c).Average())
                .ToArray();
        }

        [Fact]
        public void HarvesterSendsFullAndReducedMomentsToTheHub()
        {
            // The instance is not kept; the test depends on construction alone starting a pipeline
            // that writes events.
            new HarvesterFactory();

            JObject full = null, reduced = null;
            for (var i = 0; i < 100 && (full == null || reduced == null); i++)
            {
                Thread.Sleep(100);
                if (!File.Exists(DeviceClient.EventsFile)) continue;
                string[] lines;
                // FileShare.ReadWrite lets the file be read while the device client still holds it
                // open for writing.
                using (var reader = new StreamReader(new FileStream(DeviceClient.EventsFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    lines = reader.ReadToEnd().Split('\n');
                // The last piece is empty, or a line still being written.
                var events = lines.SkipLast(1).Select(JObject.Parse).Where(e => (string) e["deviceId"] == "harvester-dev").ToList();
                // Events are found by the message property tag, while origin, tag and data are
                // read from the nested body.
                full = events.FirstOrDefault(e => (string) e["properties"]["tag"] == "full-data");
                reduced = events.FirstOrDefault(e => (string) e["properties"]["tag"] == "reduced-data");
            }

            Assert.NotNull(full);
            Assert.NotNull(reduced);
            Assert.Equal("r2", (string) full["body"]["origin"]);
            Assert.Equal("full-data", (string) full["body"]["body"]["tag"]);
            var moments = full["body"]["body"]["data"].ToObject<double[]>();
            // The full vector holds three moments for each of 12 signals.
            Assert.Equal(36, moments.Length);
            Assert.Equal("reduced-data", (string) reduced["body"]["body"]["tag"]);
            // The tolerance absorbs last-bit differences between the pipeline's arithmetic and
            // this recomputation.
            Assert.Equal(ReducedByShippedFiles(moments), reduced["body"]["body"]["data"].ToObject<double[]>(), (a, b) => Math.Abs(a - b) < 1e-9);
        }

        [Fact]
        public void ReducedPathScalesThenAveragesEachCluster()
        {
            var scalerPath = Path.GetTempFileName();
            var clustersPath = Path.GetTempFileName();
            // The mean and scale arrays give (5-1)/2, (3-1)/1, (4-0)/1 and (8-0)/4 for the input
            // sent below.
            File.WriteAllText(scalerPath, "{\"mean\": [1, 1, 0, 0], \"scale\": [2, 1, 1, 4]}");
            File.WriteAllText(clustersPath, "[\"1\", \"0\", \"1\", \"0\"]");
            var source = new TestSource(1);
            var scaler = new DataScaler("scaler", 20, new DataScalerProperties(scalerPath));
            var reduction = new FeatureAgglomerationReductionTransformation("fart", 21, clustersPath);
            var sink = new Collector(1);
            // The chain is source, scaler, reduction, sink, each stage linked from its output 0 to
            // the next stage's input 0.
            source.RegisterSuccessor(scaler).RegisterSourceSink(0, 0);
            scaler.RegisterSuccessor(reduction).RegisterSourceSink(0, 0);
            reduction.RegisterSuccessor(sink).RegisterSourceSink(0, 0);

            source.Send(0, new[] { 5.0, 3.0, 4.0, 8.0 });

            // Scaled: 2, 2, 4, 2; cluster 0 holds features 1 and 3, cluster 1 features 0 and 2.
            Assert.Equal(new[] { 2.0, 3.0 }, (double[]) sink.Take(0).Value);
        }

        [Fact]
        public void ConnectorWithoutKeyRegistersItsDeviceOnce()
        {
            // A fresh device name on each run means the first lister must register a device that
            // does not exist yet.
            var properties = Properties("device-" + Guid.NewGuid(), null);

            var first = new AzureConnectorKeyLister(properties);
            // Two listers for one device: the second must come back with the first one's key
            // instead of a new one.
            var second = new AzureConnectorKeyLister(properties);

            Assert.True(first.Retreive());
            Assert.True(second.Retreive());
            Assert.False(string.IsNullOrEmpty(first.Key));
            Assert.Equal(first.Key, second.Key);
            Assert.True(new AzureConnector(properties).Init());
        }

        // A storage whose records several callbacks take at once, as storage callbacks run on
        // thread-pool tasks.
        private class SharedRecords : Storage
        {
            /// <summary>
            /// Count of records still to hand out. Interlocked.Decrement lets each concurrent
            /// caller claim a distinct record, so exactly the given number of calls return true.
            /// With left at 1, two callers decrement to 0 and -1, and only the first sees &gt;= 0.
            /// </summary>
            private int left;

            public SharedRecords(int records) : base("shared", 950)
            {
                left = records;
            }

            /// <summary>
            /// Raises OnDataReady on the calling thread, so the test can fire several callbacks at
            /// once.
            /// </summary>
            public void Notify() => OnDataReady();
            protected override void OnNewData(SinkModule module) { }
            public override bool OutputDataReady() => Interlocked.Decrement(ref left) >= 0;
            /// <summary>
            /// Each record holds one field; its content is irrelevant, only the number of sent
            /// events is checked.
            /// </summary>
            public override StorageRecord GetOutput() =>
                new StorageRecord(DateTime.UtcNow, Info, new object[] { 1 }, new[] { "n" }, new System.Collections.Generic.Dictionary<string, string>());
        }

        [Fact]
        public void ConnectorSendsEveryRecordOfConcurrentCallbacks()
        {
            var device = "device-" + Guid.NewGuid();
            var connector = new AzureConnector(Properties(device, "a2V5"));
            var storage = new SharedRecords(50000);
            connector.RegisterStorage(storage);
            Assert.True(connector.Init());
            connector.Run(false);

            // Eight threads notify at once, and between them all 50000 records must be sent
            // exactly once.
            var callbacks = Enumerable.Range(0, 8).Select(_ => new Thread(storage.Notify)).ToList();
            callbacks.ForEach(t => t.Start());
            callbacks.ForEach(t => t.Join());

            var sent = 0;
            for (var i = 0; i < 100 && sent < 50000; i++)
            {
                Thread.Sleep(100);
                using (var reader = new StreamReader(new FileStream(DeviceClient.EventsFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    sent = reader.ReadToEnd().Split('\n').Count(e => e.Contains($"\"deviceId\":\"{device}\""));
            }
            connector.TerminateGracefully();
            Assert.Equal(50000, sent);
        }

        [Fact]
        public void ConnectorShutsDownPlainlyAndGracefully()
        {
            // Both shutdown forms must work on a connector that was never initialised or run, even
            // when called one after the other.
            var never = new AzureConnector(Properties("never", "a2V5"));
            never.Terminate();
            never.TerminateGracefully();

            var plain = new AzureConnector(Properties("plain", "a2V5"));
            Assert.True(plain.Init());
            plain.Run(false);
            plain.Terminate();

            var graceful = new AzureConnector(Properties("graceful", "a2V5"));
            Assert.True(graceful.Init());
            graceful.Run(false);
            // Graceful shutdown runs on its own thread with a 5 s Join, so a hang fails the test
            // instead of blocking it.
            var stop = new Thread(graceful.TerminateGracefully);
            stop.Start();
            Assert.True(stop.Join(TimeSpan.FromSeconds(5)));
        }
    }
}
