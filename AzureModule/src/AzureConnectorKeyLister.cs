/*
 * Adds the device to the hub registry, or fetches its existing entry if adding fails, then exposes
 * its primary key only when the device is enabled.
 */
using System.Threading.Tasks;
using Microsoft.Azure.Devices;

namespace AzureModule
{
	internal class AzureConnectorKeyLister
	{
		public bool Status { get; private set; } = false;
		public string Key { get; private set; } = null;
		private AzureSetupProperties properties;
		public AzureConnectorKeyLister(AzureSetupProperties properties)
		{
			this.properties = properties;
		}

		public bool Retreive()
		{
			using var registry = RegistryManager.CreateFromConnectionString(properties.IotHubConn);
			Task<Device> deviceTask;
			try
			{
				deviceTask = registry.AddDeviceAsync(new Device(properties.DevName));
				deviceTask.Wait();
			}
			catch(System.AggregateException)
			{
				deviceTask = registry.GetDeviceAsync(properties.DevName);
				deviceTask.Wait();
			}

			Device device = deviceTask.Result;
			
			Status = device.Status == DeviceStatus.Enabled;
			if(Status)
			{
				Key = device.Authentication.SymmetricKey.PrimaryKey;
			}
			else
			{
				Key = null;
			}
			return Status;
		}
	}
}
