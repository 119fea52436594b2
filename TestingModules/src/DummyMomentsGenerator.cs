/*
 * Sends the same fixed table of 36 doubles on one output once a second, from a background thread
 * that the constructor starts and that never exits.
 */
using System;
using System.Threading;

namespace HarvesterCore
{
    public class DummyMomentsGenerator : DataGenerator
    {
        private double[] data = new double[] {
            -63.38353846, 1268.137774, 0.601911413, 3.000564103, 2.8821432, -0.560496185, 1.284615385, 0.663383085, -0.42950837, -0.0000769, 0.0000136, 0.362989206,
            3.106846154, 3.154052028, -0.609961375, -0.390897436, 0.067218989, 0.461609723, -2.668974359, 124.9706358, -0.2135389, 13.17474359, 4.521820406, -0.457070131,
            1.712025641, 3.531529026, 0.056732057, 1.851435897, 0.079452358, -0.620028719, 7.590538462, 1.261220992, 0.263125028, -6.824794872, 8.419730852, 1.943329963
        };

        public DummyMomentsGenerator(string name, int id) : base(name, id) 
        {
            // register 
            addOutput(name + "-output");

            Thread t = new Thread(GenerateNumbers);
            t.Start();
        }

        private void GenerateNumbers() 
        {
            Console.WriteLine("Initializing source thread...");

            while(true) 
            {
                // Each message gets its own copy of the table, so a consumer that changes its
                // array cannot change the values sent in later messages.
                double[] data = new double[this.data.Length];
                this.data.CopyTo(data, 0);

                SourceModules[0].WriteData(new DataMessage(data, Info, DateTime.UtcNow));
                // The one-second sleep sets the output rate, so a consumer sees one message per
                // second.
                Thread.Sleep(1000);
            }
        }
    }
}
