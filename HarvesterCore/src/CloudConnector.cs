/*
 * Declares the contract between a cloud controller and the harvester: storage registration,
 * running either blocking or not, and two kinds of shutdown, plain and graceful. No behaviour is
 * implemented here; concrete connectors supply all of it.
 */
namespace HarvesterCore
{
    /// <summary>
    /// The cloud connector interface that connects the cloud controller with the harvester subsystem
    /// </summary>
    public abstract class CloudConnector
    {
        /// <summary>
        /// Registers all available storage in the system with the connector. Used for inspection, analysis and job scheduling.
        /// </summary>
        /// <param name="stg">The storage container to register.</param>
        public abstract void RegisterStorage(Storage stg);

        public abstract void Run(bool blocking);

        public abstract void Terminate();
        public abstract void TerminateGracefully();
    }
}
