/*
 * Builds and starts the harvesting pipelines for robots, then keeps the process alive. The
 * constructor computes Profinet input pairs for three robots at byte addresses 0, 50 and 100, then
 * registers one robot. For that robot, a dummy moments generator feeds a printer, and two branches
 * leave the printer. One branch tags the data full-data. The other scales and reduces it before
 * tagging it reduced-data. Each branch ends in its own storage, which its own Azure connector
 * pushes on. RegisterRobotCommon is the static Profinet chain, from raw input pairs to statistical
 * moments, to which callers attach their own sinks.
 */
using AzureModule;
using HarvesterCore;
using ProfinetIOCModule;
using RobotDiagnosticsModule;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.InteropServices;

namespace FactoryModule
{
	public class HarvesterFactory
	{
		/// <summary>
		/// Every AzureConnector this factory creates is built from these same settings, one
		/// connector per branch.
		/// </summary>
		AzureSetupProperties azureSetupProperties = new AzureSetupProperties()
		{
			DevName = "harvester-dev",
			IotDeviceKey = "<IOT_DEVICE_KEY>",
			IotHubConn = "HostName=iothub.example;DeviceId=harvester-dev;SharedAccessKey=<IOT_DEVICE_KEY>",
			MinBatchSize = 1,
			Period = TimeSpan.FromSeconds(1),
			Timeout = TimeSpan.FromSeconds(10),
			
		};

		public HarvesterFactory()
		{
			var list = new List<ProfinetIOCInputPair>();
			// Each robot's pairs span 2 + 12 × 4 = 50 bytes, so starts of 0, 50 and 100 lay R1 to
			// R3 end to end without overlap.
			list.AddRange(GenerateRobotInputPairs("R1",    0));
			list.AddRange(GenerateRobotInputPairs("R2",   50));
			list.AddRange(GenerateRobotInputPairs("R3",  100));

			ProfinetIOCDataGenerator png = null;

			// RegisterRobot as shown reads neither pngen nor inputOffset, so the null generator is
			// never dereferenced on this path.
			RegisterRobot("r2", png, inputOffset: 14);
		}

		/// <summary>
		/// The layout is a cycle byte at addressStart, an eop byte at +1, then vel_A1..A6 and
		/// cur_A1..A6 as 4-byte ints. For addressStart 50 that gives cycle 50, eop 51, vel_A1 52,
		/// vel_A6 72, cur_A1 76 and cur_A6 96, with 100 next free. That makes 14 pairs in this
		/// order, which RegisterRobotCommon's 2 + 12 split relies on.
		/// </summary>
		public static List<ProfinetIOCInputPair> GenerateRobotInputPairs(string name, uint addressStart)
		{
			var ret = new List<ProfinetIOCInputPair>();
			int dataCount = 6;
			var addr = addressStart;

			ret.Add(new ProfinetIOCInputPair(){AddresToRead = addr, DataLength = 1, OutputModuleName = name + "_cycle_num", OutputDataType = typeof(byte)});
			addr += 1;
			ret.Add(new ProfinetIOCInputPair(){AddresToRead = addr, DataLength = 1, OutputModuleName = name + "_eop_num", OutputDataType = typeof(byte)});
			addr += 1;

			foreach (var lab in new string[]{"vel", "cur"})
			{
				for (int i = 1; i <= dataCount; i++)
				{
					var dataLength = 4u;
					ret.Add(new ProfinetIOCInputPair()
						   {
						        AddresToRead = addr, 
								DataLength = dataLength, 
						        OutputDataType = typeof(int),
						        OutputModuleName = name + "_" + lab + "_A" + i
						   });
					addr += dataLength;
				}
			}
			return ret;
		}

		private void RegisterRobotGather(string name, DataSource pipelineEnd)
		{
			var dataTagger = new DataTagger(name + "-data-tagger-full-data", 10, "full-data");
			// Both branches name their storage name + "-storage", so only the ids 11 and 23 tell
			// the two apart.
			var storage = new SingleStorage(name + "-storage", 11, 0);

			var azureConnector = new AzureConnector(azureSetupProperties);

			pipelineEnd.RegisterSuccessor(dataTagger)
					   .RegisterSourceSink(0, 0, 0, 0);

			storage.CreateInput("data");
			storage.CreateInput("tag");
			storage.CreateInput("data");
			storage.CreateOutput(typeof(string), "tag");
			storage.CreateOutput(typeof(object), "data");

			storage.MapInputOutput(0, 0);
			storage.MapInputOutput(1, 1);

			dataTagger.RegisterSuccessor(storage)
					   .RegisterSourceSink(0, 0, 0, 0);
			dataTagger.RegisterSuccessor(storage)
					  .RegisterSourceSink(1, 1, 0, 0);

			// Both branches call RegisterStorage, Init and Run in this order, each on a separate
			// connector and storage.
			azureConnector.RegisterStorage(storage);
			azureConnector.Init();
			azureConnector.Run(true);
		}

		private void RegisterRobotReduced(string name, DataSource pipelineEnd)
		{
			var dataScaler = new DataScaler("scaler", 20, new DataScalerProperties("RobotDiagnosticsModule/config/scaler_coeffs.json"));

			var reductionTransform = new FeatureAgglomerationReductionTransformation("fart", 21, "RobotDiagnosticsModule/config/fa_coeffs.json");
			var dataTagger = new DataTagger(name + "-data-tagger-reduced-data", 22, "reduced-data");
			var storage = new SingleStorage(name + "-storage", 23, 0);

			var azureConnector = new AzureConnector(azureSetupProperties);

			pipelineEnd.RegisterSuccessor(dataScaler)
					   .RegisterSourceSink(0, 0, 0, 0);

			dataScaler.RegisterSuccessor(reductionTransform)
					  .RegisterSourceSink(0, 0, 0, 0);

			reductionTransform.RegisterSuccessor(dataTagger)
						   .RegisterSourceSink(0, 0, 0, 0);

			storage.CreateInput("tag");
			storage.CreateInput("data");
			storage.CreateOutput(typeof(string), "tag");
			storage.CreateOutput(typeof(object), "data");

			storage.MapInputOutput(0, 0);
			storage.MapInputOutput(1, 1);

			dataTagger.RegisterSuccessor(storage)
					   .RegisterSourceSink(0, 0, 0, 0);
			dataTagger.RegisterSuccessor(storage)
					  .RegisterSourceSink(1, 1, 0, 0);

			azureConnector.RegisterStorage(storage);
			azureConnector.Init();
			azureConnector.Run(true);
		}

		public static DataSource RegisterRobotCommon(string name, ProfinetIOCDataGenerator pngen, int inputOffset)
		{
			// Twelve values are six velocities plus six currents, and lenWithoutDeg = 14 adds the
			// cycle and eop bytes. Filter outputs 0–1 go through the byte converter and 2–13
			// through the int32 converter, rejoining at the unchanged filter's inputs 0–1 and
			// 2–13. Its output 0 goes straight to the aggregator, and outputs 1–12 reach the
			// aggregator's inputs 1–12 via IntToDouble, hence a width of lenWithoutDeg − 1 = 13.
			int fullDataLength = 12;

			int lenWithoutDeg = fullDataLength + 2;
			var filterOut = new ProfinetIOCFilteroutInvalid(name + "-pn-filter-invalid", 2, lenWithoutDeg);
			var int8Conv = new ProfinetIOCIntegerConversionProcessor<byte>(name + "-pn-to-int8", 3, 2);
			var int32Conv = new ProfinetIOCIntegerConversionProcessor<int>(name + "-pn-to-int32", 4, fullDataLength);
			var unchangedFilter = new RobotChangedDataProcessor(name + "-filter-unchanged", 6, lenWithoutDeg, 2 * 13);
			// With scaling 0.001, a raw reading of 1500 reaches the aggregator as 1.5.
			var int2double = new IntToDouble(name + "-int-to-double", 7, fullDataLength, scaling: 0.001);
			var operationAggregator = new RobotOperationAggregator(name + "-op-aggregator", 8, lenWithoutDeg - 1);
			var statisticalMoments = new StatisticalMomentsCalculator(name + "-statistical-moments", 9);

			// inputOffset counts generator outputs, not bytes. With three robots' pairs
			// concatenated, R2 begins at pair 14 though its address is 50.
			pngen.RegisterSuccessor(filterOut)
				 .RegisterSourceSinkRange(inputOffset, 0, lenWithoutDeg);

			filterOut.RegisterSuccessor(int8Conv)
					 .RegisterSourceSinkRange(0, 0, 2);
			filterOut.RegisterSuccessor(int32Conv)
					 .RegisterSourceSinkRange(2, 0, fullDataLength);
			int8Conv.RegisterSuccessor(unchangedFilter)
					.RegisterSourceSinkRange(0, 0, 2);
			int32Conv.RegisterSuccessor(unchangedFilter)
					 .RegisterSourceSinkRange(0, 2, fullDataLength);
			unchangedFilter.RegisterSuccessor(int2double)
						   .RegisterSourceSinkRange(1, 0, fullDataLength);
			unchangedFilter.RegisterSuccessor(operationAggregator)
						   .RegisterSourceSink(0, 0, 0, 0);
			int2double.RegisterSuccessor(operationAggregator)
					  .RegisterSourceSinkRange(0, 1, fullDataLength);
			operationAggregator.RegisterSuccessor(statisticalMoments)
							   .RegisterSourceSink(0, 0, 0, 0);

			return statisticalMoments;
		}

		/// <summary>
		/// This path does not call RegisterRobotCommon. The printer's output feeds both branches,
		/// so the full and reduced branches see the same stream.
		/// </summary>
		private void RegisterRobot(string name, ProfinetIOCDataGenerator pngen, int inputOffset)
		{
			#region DUMMY DATA
			var dummyDataGen = new DummyMomentsGenerator(name, id:100);
			var printer = new PrinterDataProcessor<string>("printer-dummy", 101, 1);
			dummyDataGen.RegisterSuccessor(printer)
				 .RegisterSourceSink(0, 0, 0, 0);
			#endregion

			RegisterRobotGather(name, printer);
			RegisterRobotReduced(name, printer);

		}


		static void Main(string[] args)
		{
			// The constructor wires and starts everything. The endless sleep loop only keeps the
			// process from exiting while the pipelines run.
			new HarvesterFactory();

			Console.WriteLine("Done INIT");

			while (true)
			{
				Thread.Sleep(5000);	
			}
		}
	}
}
