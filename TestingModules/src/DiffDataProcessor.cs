/*
 * Subtracts the value on the second input from the value on the first and writes the difference to
 * the single output, attached to the first input's frame.
 */
namespace HarvesterCore 
{
    public class DiffDataProcessor : DataProcessor 
    {
        public DiffDataProcessor(string name, int id) : base(name, id) 
        {
            RegisterInputModule(new SinkModule("diff input1", this, 0));
            RegisterInputModule(new SinkModule("diff input2", this, 1));
            RegisterOutputModule(new SourceModule("diff output", this, 0));
        }
    
        protected override void ProcessData(SinkModule module) 
        {
            var frame1 = GetDataFromInput(0);
            var frame2 = GetDataFromInput(1);

            int source1 = frame1.Value; 
            int source2 = frame2.Value;

            // For example, 7 on input 0 and 10 on input 1 give -3.
            int data = source1 - source2;

            WriteDataToOutput(0, new DataMessage(data, frame1));
        }
    }
}
