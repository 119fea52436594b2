/*
 * Forwards records from a registered storage to an Azure IoT hub in batches. OnData drains the
 * storage into a concurrent queue whenever the storage signals output. A background thread,
 * started by Run, checks the queue every Period and sends its contents as one batch once it holds
 * at least MinBatchSize records. Init must succeed before Run, because Init creates the device
 * client and the thread; otherwise Run does nothing. Terminate and TerminateGracefully both clear
 * the flag the loop checks, but only TerminateGracefully waits for the thread to exit.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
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
		private ConcurrentQueue<StorageRecord> incomingMessages;
		

		public AzureConnector(AzureSetupProperties prop)
		{
			this.properties = prop;
			incomingMessages = new ConcurrentQueue<StorageRecord>();
		}
		
		public override void RegisterStorage(Storage stg)
		{
			stg.RegisterOutputReadyCbk(OnData);
		}

		public bool Init()
		{
			// Retrieve the key if the device doesn't already have one
			string key = null;
			// A configured key is used as-is; otherwise the lister registers or looks up the
			// device in the hub and supplies its key.
			if(properties.IotDeviceKey != null)
			{
				key = properties.IotDeviceKey;
			}
			else
			{
				AzureConnectorKeyLister lister = new AzureConnectorKeyLister(properties);
				lister.Retreive();

				// A disabled device leaves the client and thread unset, so a later Run does
				// nothing.
				if(!lister.Status)
				{
					return false;
				}
				
				key = lister.Key;
			}
			
			// The device connects under its own name and key, on the hub that the hub connection string names
			string hostName = properties.IotHubConn.Split(';').First(part => part.StartsWith("HostName=")).Substring("HostName=".Length);
			// For a hub string such as "HostName=h;SharedAccessKeyName=n;SharedAccessKey=k", only
			// "h" is reused.
			device = DeviceClient.CreateFromConnectionString($"HostName={hostName};DeviceId={properties.DevName};SharedAccessKey={key}", Microsoft.Azure.Devices.Client.TransportType.Mqtt);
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
			if(commitThread != null && commitThread.IsAlive)
			{
				commitThread.Join();
			}
		}

		private void CommitLoop()
		{
			while(true)
			{
				// The flag is read once per pass, so after termination the thread exits within
				// about one Period.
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
			// Records that OnData enqueues during this drain are included, so a batch can exceed
			// MinBatchSize.
			while(incomingMessages.Count > 0)
			{
				// Get the message from the queue
				incomingMessages.TryDequeue(out StorageRecord record);
				
				// Create the message object
				Dictionary<string, object> body = new Dictionary<string, object>();
				foreach(KeyValuePair<string, object> kvp in record.Items)
				{
					body.Add(kvp.Key, kvp.Value);
				}
				
				// Create the output message
				Dictionary<string, object> outMessage = new Dictionary<string, object>();
				// The serialized payload looks like {"timestamp":…,"origin":…,"body":{…}}.
				outMessage.Add("timestamp", record.Timestamp);
				outMessage.Add("origin", record.Origin.Name);
				outMessage.Add("body", body);
				Message azureMessage = new Message(System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(outMessage)));
				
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

			// The batch is not awaited, so the commit loop carries on at once and the send outcome
			// is only logged.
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
			// Runs on the storage's callback thread, and the concurrent queue lets it enqueue
			// while the commit thread dequeues.
			while(s.OutputDataReady())
			{
				incomingMessages.Enqueue(s.GetOutput());
			}
			Console.WriteLine($"Cloud has a data ready at {s.Info}, buffer size is now {incomingMessages.Count}");
		}
	}
}
