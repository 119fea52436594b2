/*
 * Shared contract for pipeline modules: each exposes its DataHandlerInfo.
 */
namespace HarvesterCore
{
    /// <summary>
    /// A signal flow entity. Connected in series by pass-by-reference in a data pipeline.
    /// </summary>
    public interface Module
    {
        DataHandlerInfo Info { get; }
    }
}
