/*
 * Turns each RobotOperation into a feature vector holding mean, variance and skewness for each
 * series, in the order the operation enumerates them. The operation's label goes to output 0 and
 * the numbers to output 1.
 */
using System.Linq;
using System.Collections.Generic;
using Deedle;
using HarvesterCore;

namespace RobotDiagnosticsModule
{
    public class StatisticalMomentsCalculator : DataProcessor
    {
        
        public StatisticalMomentsCalculator(string name, int id) : base(name, id)
        {
            RegisterInputModule(new SinkModule("in", this));
            RegisterOutputModule(new SourceModule("op-out", this));
            RegisterOutputModule(new SourceModule("data-out", this, 1));
        }

        protected override void ProcessData(SinkModule module)
        {
            var statistics = new List<double>();
            DataMessage data = GetDataFromInput(0);
            RobotOperation<double> op = data.Value;

            foreach( var namedSeries in op )
            {
                var series = namedSeries.Value;
                var std = series.StdDev();
                statistics.Add( series.Mean() );
                // Variance is derived by squaring the standard deviation.
                statistics.Add( std * std );
                statistics.Add( series.Skewness() );
            }

            // Any NaN statistic is replaced with 0, so no NaN reaches output 1.
            var stats = statistics.Select( (double arg) => double.IsNaN(arg) ? 0 : arg ).ToArray();
            WriteDataToOutput(0, new DataMessage(op.Label, data));
            WriteDataToOutput(1, new DataMessage(stats, data));
        }
    }
}
