/*
 * Standardizes each incoming vector element by element, subtracting a stored mean and dividing by
 * a stored scale, both read from a JSON file through DataScalerProperties before the processor is
 * built. One input and one output are registered, and every message is transformed and passed on,
 * with the received message given to the new one.
 */
using System.IO;
using System.Linq;
using HarvesterCore;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using Newtonsoft.Json.Linq;

namespace RobotDiagnosticsModule
{
    public class DataScaler : DataProcessor
    {
        readonly Vector<double> mean;

        readonly Vector<double> scale;

        public DataScaler(string name, int id, DataScalerProperties properties) : base(name, id)
        {
            mean = properties.Mean;
            scale = properties.Scale;

            RegisterInputModule( new SinkModule("in", this) );
            RegisterOutputModule( new SourceModule("out", this) );
        }

        protected override void ProcessData(SinkModule module)
        {
            DataMessage data = module.GetData();
            var vec = new DenseVector((double[]) data.Value);
            // Pointwise: an element 5 with mean 3 and scale 2 becomes (5 - 3) / 2 = 1; mean, scale
            // and input must have the same length or MathNet throws.
            var transformed = (vec - mean) / scale;
            WriteDataToOutput(0, new DataMessage(transformed.ToArray(), data));
        }
    }

    public class DataScalerProperties
    {
        public readonly Vector<double> Mean;

        public readonly Vector<double> Scale;

        public DataScalerProperties(string configJsonPath)
        {
            string json = "";
            using (var reader = new StreamReader(configJsonPath))
                json = reader.ReadToEnd();
            var config = JObject.Parse(json);
            var meanJson = (JArray) config["mean"];
            var scaleJson = (JArray) config["scale"];
            Mean = new DenseVector(meanJson.Select(c => (double) c).ToArray());
            Scale = new DenseVector(scaleJson.Select(c => (double) c).ToArray());
        }

    }
}
