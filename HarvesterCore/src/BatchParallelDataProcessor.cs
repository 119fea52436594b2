/*
 * Builds an abstract processor with numProc paired lanes: lane i gets an input numbered i and an
 * output numbered i, so a subclass reads input i and writes output i.
 */
namespace HarvesterCore
{
    /// <summary>
    /// Reference implementation for a data processor, that takes many inputs and emits output of processing.
    /// For each of the numProc lanes, one input module and one output module with the same number are registered.
    /// Logic is implemented by overriding ProcessData.
    /// </summary>
    public abstract class BatchParallelDataProcessor : DataProcessor
    {
        public BatchParallelDataProcessor(string name, int id, int numProc) : base(name, id)
        {
            //Add one input and one output module per lane
            for (var i = 0; i < numProc; i++)
            {
                // Registering the input also hooks the new-data callback, so ProcessData waits
                // until every lane holds data.
                RegisterInputModule(new SinkModule("in-" + i, this, i));
                RegisterOutputModule(new SourceModule("out-" + i, this, i));
            }
        }
    }
}
