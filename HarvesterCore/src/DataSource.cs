/*
 * Declares handler contracts: sources hand out numbered SourceModule outputs and sinks hand out
 * numbered SinkModule inputs, which PipelineBuilder connects.
 */
namespace HarvesterCore
{
    public interface DataHandler
    {
        DataHandlerInfo Info { get; }
    }

    /// <summary>
    /// A module factory that feeds data from its source to a <see cref="DataSink"/>
    /// </summary>
    public interface DataSource : DataHandler
    {
        PipelineBuilder RegisterSuccessor(DataSink successor);

        SourceModule GetOutput(int num);
    }

    public interface DataSink : DataHandler
    {
        SinkModule GetInput(int num);
    }
}
