/*
 * Runs ProcessData for a sink module each time that module reports new data.
 */
namespace HarvesterCore
{
    public abstract class ParallelDataProcessor: BatchParallelDataProcessor
    {
        public ParallelDataProcessor(string name, int id, int numProc) : base(name, id, numProc) {}

        protected override void OnNewData(SinkModule module)
        {
            ProcessData(module);
        }
    }
}
