/*
 * Produces random test data on a set number of outputs from a background thread that the
 * constructor starts. Every 10 ms that thread starts one task per output. Each task waits a random
 * 0 to 9 ms, then writes four random bytes (each 0 to 99) with a UTC timestamp to its own output.
 */
using System.Threading;
using System;
using System.Threading.Tasks;

namespace HarvesterCore
{
    public class DummyDataGenerator : DataGenerator
    {
        private readonly Random rand;

        public DummyDataGenerator(string name, int id, int numbuffers) : base(name, id) 
        {
            rand = Random.Shared;

            for(int i = 0; i < numbuffers; i++) 
            {
                addOutput("buffer" + i);
            }

            Thread t = new Thread(GenerateNumbers);
            t.Start();
        }

        private void GenerateNumbers() 
        {
            Console.WriteLine("Initializing source thread...");

            while(true) 
            {
                for(int i = 0; i < SourceModules.Count; i++) 
                {
                    // The loop counter is copied so that each lambda captures its own index and
                    // not the shared counter.
                    int tmp = i;
                    Task tsk = new Task(() => GenerateNumber(tmp));
                    tsk.Start();
                }
                Thread.Sleep(10);            
            }
        }

        private void GenerateNumber(int n) 
        {
            int sleep = rand.Next(0, 10);
            Thread.Sleep(sleep);
        
            byte[] dt = new byte[4];
            for(int i = 0; i < 4; i++) 
            {
                dt[i] = (byte)rand.Next(0, 100);
            }

            SourceModules[n].WriteData(new DataMessage(dt, SourceModules[n].Info, DateTime.UtcNow));
        }
    }
}
