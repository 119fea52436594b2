/*
 * Attaches a fixed tag to each incoming message, sending the tag alone on the first output and a
 * copy of the data, carrying the tag under the "tag" property, on the second.
 */
using System.Linq.Expressions;
using Deedle;
using HarvesterCore;

namespace RobotDiagnosticsModule
{
    public class DataTagger : DataProcessor
    {
        private string tag;

        public DataTagger(string name, int id, string tag) : base(name, id)
        {
            this.tag = tag;
            RegisterInputModule(new SinkModule("in", this));
            RegisterOutputModule(new SourceModule("out-tag", this));
            RegisterOutputModule(new SourceModule("out-data", this, 1));
        }

        protected override void ProcessData(SinkModule module)
        {
            DataMessage data = module.GetData();
            // The tag is added to a fresh message rather than to the one taken from the input.
            DataMessage taggedData = new DataMessage(data.Value, data);
            taggedData.Properties.Add("tag", tag);
            WriteDataToOutput(0, new DataMessage(tag, data));
            WriteDataToOutput(1, taggedData);
        }
    }
}
