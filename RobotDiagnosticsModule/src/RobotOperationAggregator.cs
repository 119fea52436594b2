/*
 * Splits a stream into operations: input 0 carries the operation number, and samples from the
 * other inputs are added to the current RobotOperation under their origin's name. When the number
 * changes, the finished operation is written to output 0 together with the message that opened it,
 * and a new one is started.
 */
using HarvesterCore;

namespace RobotDiagnosticsModule
{
    public class RobotOperationAggregator : DataProcessor
    {
        private DataMessage initialMessage;
        
        private RobotOperation<double> measurements = null;

        /// <summary>
        /// int.MaxValue never equals a short, so the first message always opens an operation.
        /// </summary>
        private int lastOp = int.MaxValue;

        public RobotOperationAggregator(string name, int id, int numStreams) : base(name, id)
        {
            for (int i = 0; i < numStreams; i++)
            {
                RegisterInputModule(new SinkModule("in", this, i));
                RegisterOutputModule(new SourceModule("out", this, i));
            }
        }

        protected override void ProcessData(SinkModule module)
        {
            DataMessage data = GetDataFromInput(0);
            short op = data.Value;

            if (op != lastOp)
            {
                if(measurements != null)
                {
                    var outMessage = new DataMessage(measurements, initialMessage);
                    WriteDataToOutput(0, outMessage);
                }
                measurements = new RobotOperation<double>("" + op);
                initialMessage = data;
            }

            for( int i = 1; i < GetNumInputs(); i++ )
            {
                DataMessage d = GetDataFromInput(i);
                measurements.Add(d.Origin.Name, d.Timestamp, d.Value);
            }

            lastOp = op;
        }

    }
}
