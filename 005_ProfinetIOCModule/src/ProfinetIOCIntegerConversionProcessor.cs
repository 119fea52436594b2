using System;
using HarvesterCore;

namespace ProfinetIOCModule
{
    public class ProfinetIOCIntegerConversionProcessor<T> : DataProcessor
    {
        public ProfinetIOCIntegerConversionProcessor(string name, int id) : base(name, id)
        {
            RegisterInputModule(new SinkModule("conversion in", this, 1));
            RegisterOutputModule(new SourceModule("conversion out", this, 1));
        }

        protected override void ProcessData()
        {
            DataMessage message = GetDataFromInput(1);
            if (!message.Valid)
                return;

            byte[] bytesOfMessage = (byte[])message.Value;
            object convertedValue;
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

            int outputModId = 1;
            WriteDataToOutput(outputModId, new DataMessage((T)convertedValue, message.Origin, DateTime.Now));
        }
    }
}
