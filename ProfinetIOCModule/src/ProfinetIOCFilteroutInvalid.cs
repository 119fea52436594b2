/*
 * Reads one message from each input and forwards them to the outputs with the same index only when
 * every message is valid. If any is invalid, each invalid one is logged to standard error and the
 * whole batch is dropped.
 */
using HarvesterCore;
using System;
using System.Collections.Generic;

namespace ProfinetIOCModule
{
    public class ProfinetIOCFilteroutInvalid : BatchParallelDataProcessor
    {
        public ProfinetIOCFilteroutInvalid(string name, int id, int numProc) : base(name, id, numProc) { }

        protected override void ProcessData(SinkModule module)
        {
            List<DataMessage> dataList = new List<DataMessage>();
            bool hasInvalid = false;

            for (int i = 0; i < GetNumInputs(); i++)
            {
                DataMessage dataMsg = GetDataFromInput(i);
                dataList.Add(dataMsg);
                if (!dataMsg.Valid)
                {
                    hasInvalid = true;
                    Console.Error.WriteLine("Invalid value filtered out: {0} @ {1}", dataMsg.Origin.Name, dataMsg.Timestamp);
                }
            }
            // All inputs are read before this check, so every invalid message gets logged, not
            // just the first.
            if (hasInvalid) return;

            int index = 0;
            foreach (var k in dataList)
            {
                // dataList keeps input order, so message i goes to output i.
                WriteDataToOutput(index, k);
                index++;
            }
        }
    }
}
