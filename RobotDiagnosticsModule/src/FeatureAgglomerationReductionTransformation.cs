/*
 * Reduces each incoming vector by averaging the elements that share a cluster label. The
 * constructor reads a JSON array with one label per input position and hands it to
 * FADROutputClusters; each message then yields one value per cluster, written to the single
 * output.
 */
using System;
using System.IO;
using System.Linq;
using HarvesterCore;
using Newtonsoft.Json.Linq;

namespace RobotDiagnosticsModule
{
    public class FeatureAgglomerationReductionTransformation : DataProcessor
    {

        private readonly FADROutputClusters outputClusters;

        public FeatureAgglomerationReductionTransformation(string name, int id, string configJsonPath) : base(name, id)
        {
            string json = "";
            using (var reader = new StreamReader(configJsonPath))
                json = reader.ReadToEnd();
            var config = JArray.Parse(json);
            var inputFeatures = config.Select(c => (string) c).ToList();
            outputClusters = new FADROutputClusters(inputFeatures);

            RegisterInputModule(new SinkModule("full-data", this));
            RegisterOutputModule(new SourceModule("reduced-data", this));
        }

        protected override void ProcessData(SinkModule module)
        {
            DataMessage data = module.GetData();
            double[] values = data.Value;
            var reducedValues = new double[outputClusters.OutputClusters.Count];

            foreach( var outCluster in outputClusters.OutputClusters )
            {
                var inputs = outputClusters.GetInputsForOutputCluster(outCluster);
                // Keeps elements whose position is in the cluster's list; with values [2, 4, 6]
                // and labels ["1","0","1"], cluster 0 averages 4 and cluster 1 averages (2 + 6) /
                // 2 = 4.
                var avgValue = values.Where( (double v, int i) => inputs.Contains(i) ).Average();
                reducedValues[outCluster.Output] = avgValue;
            }
                
            WriteDataToOutput(0, new DataMessage(reducedValues, data));
        }
    }
}
