/*
 * Forwards one sample per cycle from several parallel streams and drops repeats. Input 1 carries
 * the cycle number; when it differs from the previous one, input 0 goes to output 0 and each input
 * i from 2 on goes to output i-1, and otherwise those inputs are read and discarded. A warning
 * goes to standard error when a new cycle is not the expected successor.
 */
using System;
using HarvesterCore;

namespace RobotDiagnosticsModule
{
    public class RobotChangedDataProcessor : DataProcessor
    {
        private readonly int maxCycle;

        /// <summary>
        /// Because this starts at 255, a first cycle value of 255 counts as unchanged and is
        /// dropped.
        /// </summary>
        private short prevCycle = 255;

        private int predictedNextCycle = 0;

        public RobotChangedDataProcessor(string name, int id, int numStreams, int maxCycle) : base(name, id)
        {
            for (int i = 0; i < numStreams - 1; i++)
            {
                RegisterInputModule(new SinkModule("in", this, i));
                RegisterOutputModule(new SourceModule("out", this, i));
            }
            RegisterInputModule(new SinkModule("in", this, numStreams - 1));
            this.maxCycle = maxCycle;
        }

        protected override void ProcessData(SinkModule module)
        {
            DataMessage cycleData = GetDataFromInput(1);
            
            short cycle = cycleData.Value;
            bool timestampUpdated = cycle != prevCycle;

            if (!timestampUpdated){
                GetDataFromInput(0);
                for( int i = 2; i < GetNumInputs(); i++ )
                    GetDataFromInput(i);
            }
            else {
                WriteDataToOutput(0, GetDataFromInput(0));
                for( int i = 2; i < GetNumInputs(); i++ )
                    WriteDataToOutput(i-1, GetDataFromInput(i));
            }

            if (timestampUpdated && cycle != predictedNextCycle)
                Console.Error.WriteLine("{0}: Unexpected cycle number: {1}, was expecting {2}", Info, cycle, predictedNextCycle);

            if (timestampUpdated)
                predictedNextCycle = cycle + 1;
            // Wraps the expectation, so with maxCycle 256 a cycle of 255 predicts 0 next.
            if (predictedNextCycle == maxCycle)
                predictedNextCycle = 0;
            prevCycle = cycle;
        }
    }
}
