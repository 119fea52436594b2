/*
 * Describes one polled input: address, byte count, target type and output name.
 */
using System;

namespace ProfinetIOCModule
{
    public class ProfinetIOCInputPair
    {
        public uint AddresToRead;
        public uint DataLength;
        public Type OutputDataType;
        public string OutputModuleName;
    }
}
