/*
 * xUnit tests that drive HarvesterCore and RobotDiagnosticsModule processors from TestSource
 * senders into Collector sinks or storages, and check what comes out. Several processors pass data
 * on asynchronously, so tests sleep between sends or wait with timeouts before asserting. The
 * sleeps also fix the order in which inputs arrive.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using HarvesterCore;
using RobotDiagnosticsModule;
using Xunit;

namespace Tests
{
    public class FrameworkTests
    {
        [Fact]
        public void DiffWaitsForBothInputsAndWritesTheirDifference()
        {
            var first = new TestSource(1);
            var second = new TestSource(1);
            var diff = new DiffDataProcessor("diff", 1);
            var sink = new Collector(1);
            first.RegisterSuccessor(diff).RegisterSourceSink(0, 0);
            second.RegisterSuccessor(diff).RegisterSourceSink(0, 1);
            diff.RegisterSuccessor(sink).RegisterSourceSink(0, 0);

            first.Send(0, 7);
            // A value on one input alone yields nothing. Once the second arrives, 7 − 3 = 4 is
            // emitted.
            Assert.True(sink.Empty(0));
            second.Send(0, 3);
            Assert.Equal(4, (int) sink.Take(0).Value);
        }

        [Fact]
        public void CsvRowsTakeOneFrameOfEachInput()
        {
            var path = Path.GetTempFileName();
            var source = new TestSource(2);
            var csv = new CSVWritterStorage("csv", 1, 2, 0, path, ";");
            source.RegisterSuccessor(csv).RegisterSourceSinkRange(0, 0, 2);

            var stamp = new DateTime(2026, 12, 18, 10, 0, 0);
            // Two frames queue on input 0 before input 1 has any. Each row pairs the oldest frame
            // of each input, giving "stamp;1;2;5" and then "stamp;3;4;6".
            source.Send(0, new DataMessage(new byte[] { 1, 2 }, source.GetOutput(0).Info, stamp));
            source.Send(0, new DataMessage(new byte[] { 3, 4 }, source.GetOutput(0).Info, stamp));
            Thread.Sleep(200);
            source.Send(1, 5);
            Thread.Sleep(200);
            source.Send(1, 6);

            string[] rows = null;
            // This polls for up to 50 × 100 ms until both rows exist, since rows are written
            // asynchronously.
            for (var i = 0; i < 50 && (rows == null || rows.Length < 2); i++)
            {
                Thread.Sleep(100);
                // FileShare.ReadWrite is needed because the storage keeps its writer open on the
                // file.
                using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    rows = reader.ReadToEnd().Split('\n', StringSplitOptions.RemoveEmptyEntries);
            }
            Assert.Equal(new[] { $"{stamp};1;2;5", $"{stamp};3;4;6" }, rows);
        }

        [Fact]
        public void MovingAverageEmitsTheMeanOfEachFullWindow()
        {
            var source = new TestSource(1);
            // A window of 2 with SampleTime.Last is fed 1, 3 and 5 at t0, t1 and t2. It emits mean
            // 2 stamped t1, then mean 4 stamped t2, because the window slides by one. Three inputs
            // give only two outputs.
            var average = new MovingAvgDataProcessor<int, double>("avg", 1, 2, MovingAvgDataProcessor<int, double>.SampleTime.Last);
            var sink = new Collector(1);
            source.RegisterSuccessor(average).RegisterSourceSink(0, 0);
            average.RegisterSuccessor(sink).RegisterSourceSink(0, 0);

            var start = new DateTime(2026, 12, 18);
            for (var i = 0; i < 3; i++)
            {
                source.Send(0, new DataMessage(1 + 2 * i, source.GetOutput(0).Info, start.AddSeconds(i)));
                Thread.Sleep(50);
            }

            var firstMean = sink.Take(0);
            Assert.Equal(2.0, (double) firstMean.Value);
            Assert.Equal(start.AddSeconds(1), firstMean.Timestamp);
            var secondMean = sink.Take(0);
            Assert.Equal(4.0, (double) secondMean.Value);
            Assert.Equal(start.AddSeconds(2), secondMean.Timestamp);
            Assert.True(sink.Empty(0));
        }

        [Fact]
        public void MultiStorageGroupMakesOneRecordOfItsInputs()
        {
            var source = new TestSource(2);
            var storage = new MultiStorage("multi", 1);
            storage.CreateInput("a");
            storage.CreateInput("b");
            storage.CreateOutput(typeof(int), "first");
            storage.CreateOutput(typeof(string), "second");
            // An output past the group's inputs takes no part in its records.
            storage.CreateOutput(typeof(int), "unused");
            storage.CreateInputGroup(new[] { 0, 1 }, 0, 1);
            var records = new System.Collections.Concurrent.BlockingCollection<StorageRecord>();
            // The callback drains every ready record into a blocking collection, so TryTake can
            // wait up to 5 s for one.
            storage.RegisterOutputReadyCbk(s => { while (s.OutputDataReady()) records.Add(s.GetOutput()); });
            source.RegisterSuccessor(storage).RegisterSourceSinkRange(0, 0, 2);

            var stamp = new DateTime(2026, 12, 18, 9, 0, 0);
            source.Send(0, 11);
            Thread.Sleep(100);
            source.Send(1, new DataMessage("x", source.GetOutput(1).Info, stamp));

            Assert.True(records.TryTake(out var record, 5000));
            Assert.Equal(11, record.GetTypedData<int>("first"));
            Assert.Equal("x", record.GetTypedData<string>("second"));
            // The record carries input 1's timestamp, not that of the earlier input 0.
            Assert.Equal(stamp, record.Timestamp);
            Assert.Equal("src-1", record.Origin.Name);
        }

        [Fact]
        public void PcaProjectsTheCenteredVector()
        {
            var path = Path.GetTempFileName();
            // Centering gives [3, 5] − [1, 1] = [2, 4]. Then [1, 0]·[2, 4] = 2 and [1, 2]·[2, 4] =
            // 2 + 8 = 10.
            File.WriteAllText(path, "{\"components\": [[1, 0], [1, 2]], \"mean\": [1, 1]}");
            var source = new TestSource(1);
            var pca = new PCAReductionTransformation("pca", 1, path);
            var sink = new Collector(1);
            source.RegisterSuccessor(pca).RegisterSourceSink(0, 0);
            pca.RegisterSuccessor(sink).RegisterSourceSink(0, 0);

            source.Send(0, new[] { 3.0, 5.0 });

            Assert.Equal(new[] { 2.0, 10.0 }, ((System.Collections.Generic.List<double>) sink.Take(0).Value).ToArray());
        }

        [Fact]
        public void PipelineAndStorageReportStructureErrors()
        {
            var source = new TestSource(1);
            var storage = new SingleStorage("single", 1, 0);
            storage.CreateInput("in");
            storage.CreateOutput(typeof(int), "out");

            // Output 1 of a one-output source and input 1 of a one-input storage are both out of
            // range. Mapping the same pair twice throws, and so does GetOutput before any data has
            // arrived.
            Assert.Throws<HarvesterPipeStructureException>(() => source.RegisterSuccessor(storage).RegisterSourceSink(1, 0));
            Assert.Throws<HarvesterPipeStructureException>(() => source.RegisterSuccessor(storage).RegisterSourceSink(0, 1));
            storage.MapInputOutput(0, 0);
            Assert.Throws<HarvesterStorageMappingException>(() => storage.MapInputOutput(0, 0));
            Assert.Throws<HarvesterStorageOutputNotReadyException>(() => storage.GetOutput());
        }
    }
}
