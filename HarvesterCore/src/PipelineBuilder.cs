/*
 * Connects a source's numbered output modules to a sink's numbered input modules. Each link adds
 * the sink module as a successor of the source module, so messages written to the source reach it.
 * Every method returns the builder so calls can be chained. A module number that does not exist is
 * reported as HarvesterPipeStructureException.
 */
using System.Collections.Generic;

namespace HarvesterCore
{
    public class PipelineBuilder
    {
        /// <summary>
        /// Module numbers for one link; any offsets are added when the link is registered.
        /// </summary>
        public struct IOPair
        {
            public int Sink;
            public int Source;
        }

        private readonly DataSource source;
        private readonly DataSink sink;

        public PipelineBuilder(DataSource source, DataSink sink)
        {
            this.source = source;
            this.sink = sink;
        }

        /// <summary>
        /// Connect a specific output module on source to a specific input module on sink.
        /// </summary>
        /// <exception cref="HarvesterPipeStructureException"></exception>
        public PipelineBuilder RegisterSourceSink(int sourceNumber, int sinkNumber, int sourceOffset=0, int sinkOffset=0)
        {
            // Offsets shift both numbers, for example sourceNumber 2 with sourceOffset 10 looks up
            // output 12.
            var sourceNum = sourceNumber + sourceOffset;
            var sinkNum = sinkNumber + sinkOffset;

            SourceModule sourcemod;
            SinkModule sinkmod;

            try
            {
                sourcemod = source.GetOutput(sourceNum);
            }
            catch (KeyNotFoundException)
            {
                throw new HarvesterPipeStructureException($"{source.Info} does not have source module {sourceNum}");
            }

            try
            {
                sinkmod = sink.GetInput(sinkNum);
            }
            catch (KeyNotFoundException)
            {
                throw new HarvesterPipeStructureException($"{sink.Info} does not have source {sinkNum}");
            }

            // Links are kept in a list, so registering the same pair twice delivers each message
            // twice.
            sourcemod.RegisterSuccessor(sinkmod);

            return this;
        }
        
        /// <summary>
        /// Pairs are linked in collection order; if one fails, the links made before it stay in
        /// place.
        /// </summary>
        public PipelineBuilder RegisterSourceSinkCollection(ICollection<IOPair> pairs, int sourceOffset = 0,
            int sinkOffset = 0)
        {
            foreach (var p in pairs)
            {
                RegisterSourceSink(p.Source, p.Sink, sourceOffset, sinkOffset);
            }

            return this;
        }

        /// <summary>
        /// Links source sourcesFrom+i to sink sinksFrom+i, so (4, 0, 3) gives 4→0, 5→1, 6→2; a
        /// count of zero or less links nothing.
        /// </summary>
        public PipelineBuilder RegisterSourceSinkRange(int sourcesFrom, int sinksFrom, int numElements)
        {
            for (int i = 0; i < numElements; i++)
            {
                RegisterSourceSink(i, i, sourcesFrom, sinksFrom);
            }

            return this;
        }
    }
}
