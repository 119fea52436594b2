/*
 * Tests the Profinet processors and the robot diagnostics chain. Each test links a TestSource to
 * the processor under test and a Collector, pushes values through, and reads what arrives on each
 * input. Several processors act only once every lane has a value, so the tests send one value per
 * lane and pause between sets. The last test runs the generator on a process image file that it
 * writes itself, taking the chain from byte frames to per-operation moments.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using FactoryModule;
using HarvesterCore;
using ProfinetIOCModule;
using RobotDiagnosticsModule;
using Xunit;

namespace Tests
{
    public class ProfinetTests
    {
        /// <summary>
        /// Exposes the protected ProcessData so the float instantiation, which has no integer
        /// conversion, can be called directly.
        /// </summary>
        private class FloatConversion : ProfinetIOCIntegerConversionProcessor<float>
        {
            public FloatConversion() : base("to-float", 1, 1) { }

            public void Convert(SinkModule module) => ProcessData(module);
        }

        [Fact]
        public void IntegerConversionConvertsEachLaneToItsType()
        {
            var source = new TestSource(2);
            var int8 = new ProfinetIOCIntegerConversionProcessor<byte>("to-int8", 1, 1);
            var int32 = new ProfinetIOCIntegerConversionProcessor<int>("to-int32", 2, 2);
            var sink = new Collector(3);
            source.RegisterSuccessor(int8).RegisterSourceSink(0, 0);
            source.RegisterSuccessor(int32).RegisterSourceSink(1, 1);
            int8.RegisterSuccessor(sink).RegisterSourceSink(0, 0);
            // Maps the int32 processor's outputs 0 and 1 to sink inputs 1 and 2, so lane 1 arrives
            // on input 2 and input 1 stays empty.
            int32.RegisterSuccessor(sink).RegisterSourceSinkRange(0, 1, 2);

            // Sent first on lane 1; because Take(2) below yields -123456, this invalid message
            // must have been dropped.
            source.Send(1, DataMessage.GetInvalidMessage(source.GetOutput(1).Info, DateTime.Now));
            source.Send(0, new byte[] { 7 });
            // BitConverter uses this machine's byte order, and the conversion must read those same
            // four bytes back as -123456.
            source.Send(1, BitConverter.GetBytes(-123456));

            Assert.Equal((byte) 7, (byte) sink.Take(0).Value);
            var converted = sink.Take(2);
            Assert.Equal(-123456, (int) converted.Value);
            Assert.Equal("src-1", converted.Origin.Name);
            Assert.True(sink.Empty(1));

            var toFloat = new FloatConversion();
            var input = new SinkModule("in", toFloat);
            input.Receive(new DataMessage(new byte[4], input.Info, DateTime.Now));
            // Four bytes for a float have no integer conversion, so ProcessData throws
            // ProfinetUnknownDataTypeException.
            Assert.Throws<ProfinetUnknownDataTypeException>(() => toFloat.Convert(input));
        }

        [Fact]
        public void FilterPassesWholeValidSetsOnly()
        {
            var source = new TestSource(2);
            var filter = new ProfinetIOCFilteroutInvalid("filter", 2, 2);
            var sink = new Collector(2);
            source.RegisterSuccessor(filter).RegisterSourceSinkRange(0, 0, 2);
            filter.RegisterSuccessor(sink).RegisterSourceSinkRange(0, 0, 2);

            source.Send(0, new byte[] { 1 });
            source.Send(1, DataMessage.GetInvalidMessage(source.GetOutput(1).Info, DateTime.Now));
            // A set with one invalid lane passes nothing, and the valid 1 on lane 0 is not kept
            // for later pairing, as the final Empty shows.
            Assert.True(sink.Empty(0));
            source.Send(0, new byte[] { 2 });
            source.Send(1, new byte[] { 3 });

            Assert.Equal(new byte[] { 2 }, sink.Take(0).Value);
            Assert.Equal(new byte[] { 3 }, sink.Take(1).Value);
            Assert.True(sink.Empty(0));
        }

        [Fact]
        public void ChangedDataFilterDropsRepeatedCountersAndWraps()
        {
            var error = new StringWriter();
            var oldError = Console.Error;
            // Captures warnings so the test can show that the wrap-around raises no cycle message;
            // the finally block restores the real stream for other tests.
            Console.SetError(error);
            try
            {
                var source = new TestSource(3);
                var filter = new RobotChangedDataProcessor("unchanged", 6, 3, 3);
                var sink = new Collector(2);
                source.RegisterSuccessor(filter).RegisterSourceSinkRange(0, 0, 3);
                filter.RegisterSuccessor(sink).RegisterSourceSinkRange(0, 0, 2);

                // Lane 1 carries these counters and lane 2 the index i. Sets whose counter equals
                // the previous one are dropped, so indices 0, 2, 3 and 5 pass, and the fall from 2
                // to 0 is taken as a wrap.
                var counters = new byte[] { 0, 0, 1, 2, 2, 0 };
                for (var i = 0; i < counters.Length; i++)
                {
                    source.Send(0, (byte) 9);
                    source.Send(1, counters[i]);
                    source.Send(2, i);
                    Thread.Sleep(100);
                }

                // Only lanes 0 and 2 reach the sink, on its inputs 0 and 1; the counter lane
                // itself is not forwarded.
                Assert.Equal(new[] { 0, 2, 3, 5 }, Enumerable.Range(0, 4).Select(_ => (int) sink.Take(1).Value));
                Assert.Equal((byte) 9, (byte) sink.Take(0).Value);
                Assert.True(sink.Empty(1));
            }
            finally
            {
                Console.SetError(oldError);
            }
            Assert.DoesNotContain("Unexpected cycle number", error.ToString());
        }

        [Fact]
        public void AggregatorFilesSamplesUnderTheirSignalPerOperation()
        {
            var source = new TestSource(3);
            // Lane 0 carries the operation number and lanes 1 and 2 the signals, filed under the
            // names of their source outputs.
            var aggregator = new RobotOperationAggregator("aggregator", 8, 3);
            var sink = new Collector(1);
            source.RegisterSuccessor(aggregator).RegisterSourceSinkRange(0, 0, 3);
            aggregator.RegisterSuccessor(sink).RegisterSourceSink(0, 0);

            // Operation 1 is emitted only once operation 2 starts; operation 2 is never closed, so
            // nothing more arrives.
            foreach (var (op, value) in new[] { (1, 1.0), (1, 2.0), (2, 5.0) })
            {
                source.Send(0, (byte) op);
                source.Send(1, value);
                source.Send(2, -value);
                Thread.Sleep(100);
            }

            var operation = (RobotOperation<double>) sink.Take(0).Value;
            Assert.Equal("1", operation.Label);
            Assert.Equal(new[] { 1.0, 2.0 }, operation.GetTimeseries("src-1").Values.ToArray());
            Assert.Equal(new[] { -1.0, -2.0 }, operation.GetTimeseries("src-2").Values.ToArray());
            Assert.True(sink.Empty(0));
        }

        [Fact]
        public void MomentsAreMeanVarianceAndSkewnessPerSignal()
        {
            var source = new TestSource(1);
            // The label goes to output 0 and the moment vector to output 1, as mean, variance and
            // skewness per signal.
            var moments = new StatisticalMomentsCalculator("moments", 9);
            var sink = new Collector(2);
            source.RegisterSuccessor(moments).RegisterSourceSink(0, 0);
            moments.RegisterSuccessor(sink).RegisterSourceSinkRange(0, 0, 2);

            var operation = new RobotOperation<double>("4");
            var start = DateTime.Now;
            foreach (var (value, i) in new[] { 1.0, 2.0, 3.0 }.Select((v, i) => (v, i)))
                operation.Add("a", start.AddSeconds(i), value);
            operation.Add("b", start, 5.0);
            source.Send(0, operation);

            Assert.Equal("4", (string) sink.Take(0).Value);
            // Signal a (1, 2, 3) gives mean 2, variance (1+0+1)/(3-1)=1 and skewness 0; signal b,
            // one sample of 5, gives 5, 0, 0.
            Assert.Equal(new[] { 2.0, 1.0, 0.0, 5.0, 0.0, 0.0 }, (double[]) sink.Take(1).Value, (a, b) => Math.Abs(a - b) < 1e-9);
        }

        [Fact]
        public void MacAddressesParseWithDashesOrColons()
        {
            var expected = new byte[] { 0x00, 0x1b, 0x2c, 0xff, 0x10, 0x0a };
            // Dash or colon separators are accepted, and hex digits in either case.
            Assert.Equal(expected, ProfinetIOCConfig.GetMacFromString("00-1B-2C-FF-10-0A"));
            Assert.Equal(expected, ProfinetIOCConfig.GetMacFromString("00:1b:2c:ff:10:0a"));
            // Five groups instead of six must be rejected.
            Assert.Throws<ArgumentException>(() => ProfinetIOCConfig.GetMacFromString("00:1b:2c:ff:10"));
        }

        /// <summary>
        /// Frame layout: byte 0 is the cycle, byte 1 is eop, then 12 big-endian int32 values, value
        /// through value+11, at offset 2+4i.
        /// </summary>
        private static void WriteFrame(byte cycle, byte eop, int value)
        {
            var frame = new byte[2 + 12 * 4];
            frame[0] = cycle;
            frame[1] = eop;
            for (var i = 0; i < 12; i++)
            {
                var bytes = BitConverter.GetBytes(value + i);
                Array.Reverse(bytes);
                bytes.CopyTo(frame, 2 + 4 * i);
            }
            // Writing a temp file and moving it over the image means the generator never reads a
            // half-written frame; the sleep gives it time to sample.
            File.WriteAllBytes("process_image.tmp", frame);
            File.Move("process_image.tmp", "process_image.bin", true);
            Thread.Sleep(150);
        }

        [Fact]
        public void GeneratorOnTheStandInFeedsTheRobotChain()
        {
            // Starting without an image makes the generator's first samples invalid, which the
            // lines after the setup check.
            File.Delete("process_image.bin");
            var config = new ProfinetIOCConfig
            {
                AdapterMacAddr = ProfinetIOCConfig.GetMacFromString("00-1B-2C-FF-10-0A"),
                HwConfigPath = "hwconfig.xml",
                Period = 10,
                BigEndian = true
            };
            var generator = new ProfinetIOCDataGenerator("pn", 1, config, HarvesterFactory.GenerateRobotInputPairs("R1", 0).ToArray());
            var raw = new Collector(1);
            // Generator output 2 is the R1_vel_A1 signal, collected raw to see validity before the
            // chain filters anything.
            generator.RegisterSuccessor(raw).RegisterSourceSink(2, 0);
            var moments = new Collector(2);
            // RegisterRobotCommon returns the chain's last stage, whose label and moment outputs
            // go to collector inputs 0 and 1.
            HarvesterFactory.RegisterRobotCommon("R1", generator, 0).RegisterSuccessor(moments).RegisterSourceSinkRange(0, 0, 2);

            var missing = raw.Take(0);
            Assert.False(missing.Valid);
            Assert.Equal("R1_vel_A1", missing.Origin.Name);

            // The cycle number never changes in the same frame as the counter, so that a sample
            // taken while the file is replaced cannot file new values under the old operation.
            WriteFrame(1, 0, 1000);
            WriteFrame(1, 0, 9000);
            WriteFrame(1, 1, 3000);
            WriteFrame(2, 1, 3000);
            WriteFrame(2, 2, 5000);
            WriteFrame(3, 2, 5000);
            WriteFrame(3, 3, 7000);

            // Only frames where byte 1 changes pass, so the 9000 frame is dropped. Operation 1
            // gets 1000 and 3000, operation 2 gets 5000, and operation 3 is never closed.
            Assert.Equal("1", (string) moments.Take(0).Value);
            var first = (double[]) moments.Take(1).Value;
            Assert.Equal("2", (string) moments.Take(0).Value);
            var second = (double[]) moments.Take(1).Value;
            Assert.Equal(36, first.Length);
            for (var i = 0; i < 12; i++)
            {
                // Values arrive divided by 1000: signal i in operation 1 is 1+0.001i and 3+0.001i,
                // giving mean 2+0.001i and variance ((-1)^2+1^2)/1 = 2.
                Assert.Equal(2.0 + 0.001 * i, first[3 * i], 9);
                Assert.Equal(2.0, first[3 * i + 1], 9);
                Assert.Equal(5.0 + 0.001 * i, second[3 * i], 9);
                // Operation 2 has one sample per signal, so its variance is 0.
                Assert.Equal(0.0, second[3 * i + 1]);
            }
            // Invalid samples taken before the image existed may still be queued ahead of valid ones.
            Assert.Contains(Enumerable.Range(0, 100).Select(_ => raw.Take(0)), m => m.Valid);
            File.Delete("process_image.bin");
        }
    }
}
