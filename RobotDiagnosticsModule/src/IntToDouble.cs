/*
 * Converts an integer value to a double by multiplying it by a fixed scaling factor, so 250 with
 * scaling 0.01 gives 2.5.
 */
using HarvesterCore;

namespace RobotDiagnosticsModule
{
    public class IntToDouble : ParallelDataProcessor
    {
        private double scaling;

        public IntToDouble(string name, int id, int numProc, double scaling) : base(name, id, numProc)
        {
            this.scaling = scaling;
        }

        protected override void ProcessData(SinkModule module)
        {
            DataMessage data = module.GetData();
            int valueInt = data.Value;
            double valueFloat = valueInt * scaling;
            // The output number equals the input number, keeping streams paired.
            WriteDataToOutput(module.Info.Number, new DataMessage(valueFloat, data));
        }
    }
}
