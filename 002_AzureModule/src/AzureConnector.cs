using System;
using System.Collections.Generic;
using System.Threading;
using HarvesterCore;
using Microsoft.Azure.Devices.Client;
using Microsoft.Azure.Devices.Common.Exceptions;
using Newtonsoft.Json;

namespace AzureModule
{
	public class AzureConnector : CloudConnector
	{
		private static readonly string PRODUCT_ID = "ModularDataHarvesterForAzure";

		private Thread commitThread;
		private bool threadCommitEnabled;
		
		private bool initialized;
		private DeviceClient device;
		private AzureSetupProperties properties;
		private Queue<StorageRecord> incomingMessages;
		

		public AzureConnector(AzureSetupProperties prop)
		{
			this.properties = prop;
			incomingMessages = new Queue<StorageRecord>();
		}
		
		public override void RegisterStorage(Storage stg)
		{
			stg.RegisterOutputReadyCbk(OnData);
		}

		public bool Init()
		{
			// Retrieve the key if the device doesn't already have one
			string key = null;
			if(properties.IotDeviceKey != null)
			{
				key = properties.IotDeviceKey;
			}
			else
			{
				AzureConnectorKeyLister lister = new AzureConnectorKeyLister(properties);
				lister.Retreive();

				if(!lister.Status)
				{
					return false;
				}
				
				key = lister.Key;
			}
			
			device = DeviceClient.CreateFromConnectionString(properties.IotHubConn, Microsoft.Azure.Devices.Client.TransportType.Mqtt);
			device.ProductInfo = PRODUCT_ID;

			commitThread = new Thread(CommitLoop);
			initialized = true;
			return initialized;
		}

		public override void Run(bool blocking)
		{
			if(initialized)
			{
				threadCommitEnabled = true;
				commitThread.Start();
			}
		}

		public override void Terminate()
		{
			threadCommitEnabled = false;
		}

		public override void TerminateGracefully()
		{
			threadCommitEnabled = false;
			commitThread.Join();
		}

		private void CommitLoop()
		{
			while(true)
			{
				if(!threadCommitEnabled)
				{
					Console.WriteLine("Azure thread quitting");
					return;
				}
				
				// If we have enough messages to hit the batch size
				if(incomingMessages.Count >= properties.MinBatchSize)
				{
					SendMessages();
				}

				Thread.Sleep(properties.Period);
			}
		}

		private void SendMessages()
		{
			List<Message> messageList = new List<Message>();
			while(incomingMessages.Count > 0)
			{
				// Get the message from the queue
				StorageRecord record = incomingMessages.Dequeue();
				
				// Create the message object
				Dictionary<string, object> body = new Dictionary<string, object>();
				foreach(KeyValuePair<string, object> kvp in record.Items)
				{
					body.Add(kvp.Key, kvp.Value);
				}
				
				// Create the output message
				Dictionary<string, object> outMessage = new Dictionary<string, object>();
				outMessage.Add("timestamp", record.Timestamp);
				outMessage.Add("origin", record.Origin.Name);
				outMessage.Add("body", body);
				Message azureMessage = new Message(System.Text.Encoding.ASCII.GetBytes(JsonConvert.SerializeObject(outMessage)));
				
				// Add Azure-specific perks
				azureMessage.Properties.Add("harvester", properties.DevName);
				foreach(KeyValuePair<string, string> customProperty in record.Properties)
				{
					azureMessage.Properties.Add(customProperty.Key, customProperty.Value);
				}
				
				// Add to the gang
				messageList.Add(azureMessage);

				Console.WriteLine(JsonConvert.SerializeObject(outMessage));
			}

			var sendTask = device.SendEventBatchAsync(messageList);
			sendTask.ContinueWith(task =>
			{
				if(!task.IsCompletedSuccessfully)
				{
					Console.WriteLine("A message could not be sent");
				}
				else Console.WriteLine("Message sent");
			});
		}

		private void OnData(Storage s)
		{
			while(s.OutputDataReady())
			{
				incomingMessages.Enqueue(s.GetOutput());
			}
			Console.WriteLine($"Cloud has a data ready at {s.Info}, buffer size is now {incomingMessages.Count}");
		}
	}
}
