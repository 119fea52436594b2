/*
 * Projects each incoming vector onto principal components loaded from a JSON file holding a
 * "components" array of rows and a "mean" array. Each message is centred by the mean and
 * multiplied by the component matrix, and the result is written to the single output.
 */
using System.IO;
using System.Linq;
using HarvesterCore;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RobotDiagnosticsModule
{
    public class PCAReductionTransformation : DataProcessor
    {
        private Matrix<double> W;
        
        private Vector<double> mean;

        public PCAReductionTransformation(string name, int id, string configJsonPath) : base(name, id)
        {
            string json = "";
            using (var reader = new StreamReader(configJsonPath))
                json = reader.ReadToEnd();

            var config = JToken.Parse(json);
            var components = (JArray) config["components"];
            var meanJson = (JArray) config["mean"];
			var componentsArray = components.Select((JToken row) => row.Values<double>().ToArray()).ToArray();
            mean = new DenseVector(meanJson.Select((JToken e) => e.Value<double>()).ToArray());
            // Each JSON row becomes a matrix row, so k rows of length n map an n-element input to
            // k outputs.
            W = Matrix<double>.Build.DenseOfRowArrays(componentsArray);

            RegisterInputModule(new SinkModule("full-data", this));
            RegisterOutputModule(new SourceModule("reduced-data", this));
        }

        protected override void ProcessData(SinkModule module)
        {
            DataMessage data = module.GetData();
            Vector<double> vec = new DenseVector(data.Value);
            var transformed = W * (vec - mean);
            // The result is sent as a List<double>, not an array.
            WriteDataToOutput(0, new DataMessage(transformed.ToList(), data));
        }
    }
}
