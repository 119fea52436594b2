/*
 * Logs each message that arrives on any input, then forwards it unchanged to the output with the
 * same number as that input.
 */
using System;

namespace HarvesterCore
{
    public class PrinterDataProcessor<T> : ParallelDataProcessor
    {
        public PrinterDataProcessor(string name, int id, int numInputs) : base(name, id, numInputs) 
        { }

        protected override void ProcessData(SinkModule module) 
        {
            var val = module.GetData();
            Console.WriteLine($"[OUTPUT] {module.Info} got {val}");
            WriteDataToOutput(module.Info.Number, val);
        }
    }
}
