/*
 * The Profinet library's example. A ProfinetIOCDataGenerator samples one robot's input pairs, as
 * HarvesterFactory.GenerateRobotInputPairs makes them, from the controller stand-in, wired as
 * HarvesterFactory.RegisterRobotCommon wires a robot. The example itself writes the process image
 * frames that the generator reads: the _cycle_num byte (the operation), the _eop_num byte (the
 * counter of new samples) and six velocities and six currents as big-endian int32. It prints each
 * finished operation's number and the mean, variance and skewness of each signal (values x 0.001).
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using FactoryModule;
using HarvesterCore;
using ProfinetIOCModule;

namespace ProfinetExample
{
    public static class Program
    {
        private const int Operations = 3;
        private const int SamplesPerOperation = 4;

        private static readonly string imagePath = Environment.GetEnvironmentVariable("PNW_PROCESS_IMAGE") ?? "process_image.bin";

        public static void Main(string[] args)
        {
            var pairs = HarvesterFactory.GenerateRobotInputPairs("R1", 0);
            var config = new ProfinetIOCConfig
            {
                AdapterMacAddr = ProfinetIOCConfig.GetMacFromString("00-1B-2C-FF-10-0A"),
                HwConfigPath = "hwconfig.xml",
                Period = 20,
                BigEndian = true
            };

            // With no image yet, every sample is invalid and the filter reports it.
            File.Delete(imagePath);
            var generator = new ProfinetIOCDataGenerator("pn-controller", 1, config, pairs.ToArray());
            var printer = new OperationPrinter(pairs.Skip(2).Select(p => p.OutputModuleName).ToArray());
            HarvesterFactory.RegisterRobotCommon("R1", generator, 0)
                .RegisterSuccessor(printer)
                .RegisterSourceSinkRange(0, 0, 2);
            Thread.Sleep(100);

            byte eop = 0;
            var values = new int[12];
            for (byte op = 1; op <= Operations + 1; op++)
            {
                // The operation changes in a frame of its own, with the counter unchanged, so that
                // a sample taken while the file is replaced files no values under the wrong one.
                if (op > 1) WriteFrame(op, eop, values);
                for (var s = 0; s < (op <= Operations ? SamplesPerOperation : 1); s++)
                {
                    if (op > 1 || s > 0) eop = (byte) ((eop + 1) % 26);
                    for (var i = 0; i < values.Length; i++)
                        values[i] = 1000 * (i + 1) + 100 * op + 10 * s * s;
                    WriteFrame(op, eop, values);
                }
            }

            Thread.Sleep(500);
        }

        private static void WriteFrame(byte cycle, byte eop, int[] values)
        {
            var frame = new byte[2 + 4 * values.Length];
            frame[0] = cycle;
            frame[1] = eop;
            for (var i = 0; i < values.Length; i++)
            {
                var bytes = BitConverter.GetBytes(values[i]);
                if (BitConverter.IsLittleEndian) Array.Reverse(bytes);
                bytes.CopyTo(frame, 2 + 4 * i);
            }
            File.WriteAllBytes(imagePath + ".tmp", frame);
            File.Move(imagePath + ".tmp", imagePath, true);
            Thread.Sleep(120);
        }

        private class OperationPrinter : DataProcessor
        {
            private readonly string[] signals;

            public OperationPrinter(string[] signals) : base("operation-printer", 200)
            {
                this.signals = signals;
                RegisterInputModule(new SinkModule("label", this, 0));
                RegisterInputModule(new SinkModule("moments", this, 1));
            }

            protected override void ProcessData(SinkModule module)
            {
                string label = GetDataFromInput(0).Value;
                double[] moments = GetDataFromInput(1).Value;
                Console.WriteLine($"operation {label}: {moments.Length} moments");
                for (var i = 0; i < signals.Length; i++)
                    Console.WriteLine($"  {signals[i],-10} mean {moments[3 * i],9:0.####} variance {moments[3 * i + 1],9:0.######} skewness {moments[3 * i + 2],7:0.####}");
            }
        }
    }
}
