/*
 * Turns raw byte messages into integers of type T. For each valid incoming message it decodes the
 * leading bytes with BitConverter in host byte order and sends the value, with the original origin
 * and a new timestamp, to the output numbered like the input module. Invalid messages are dropped
 * without output.
 */
using System;
using HarvesterCore;

namespace ProfinetIOCModule
{
    public class ProfinetIOCIntegerConversionProcessor<T> : ParallelDataProcessor
    {
        public ProfinetIOCIntegerConversionProcessor(string name, int id, int numProc) : base(name, id, numProc) { }

        protected override void ProcessData(SinkModule module)
        {
            DataMessage message = module.GetData();
            if (!message.Valid)
                return;

            byte[] bytesOfMessage = (byte[])message.Value;
            object convertedValue;
            // Only these seven types are accepted and any other T throws; the buffer needs at
            // least the size of T, and extra bytes are ignored, so 01 00 00 00 read as Int32 on a
            // little-endian host gives 1.
            if (typeof(T) == typeof(UInt64))
                convertedValue = BitConverter.ToUInt64(bytesOfMessage, 0);
            else if (typeof(T) == typeof(UInt32))
                convertedValue = BitConverter.ToUInt32(bytesOfMessage, 0);
            else if (typeof(T) == typeof(UInt16))
                convertedValue = BitConverter.ToUInt16(bytesOfMessage, 0);
            else if (typeof(T) == typeof(Int64))
                convertedValue = BitConverter.ToInt64(bytesOfMessage, 0);
            else if (typeof(T) == typeof(Int32))
                convertedValue = BitConverter.ToInt32(bytesOfMessage, 0);
            else if (typeof(T) == typeof(Int16))
                convertedValue = BitConverter.ToInt16(bytesOfMessage, 0);
            else if (typeof(T) == typeof(byte))
                convertedValue = bytesOfMessage[0];
            else
                throw new ProfinetUnknownDataTypeException("Unknown format to convert to");

            // Input module n always feeds output n.
            int outputModId = module.Info.Number;
            WriteDataToOutput(outputModId, new DataMessage(convertedValue, message.Origin, DateTime.Now));
        }
    }
}
