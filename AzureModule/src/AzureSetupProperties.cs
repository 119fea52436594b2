/*
 * Settings the Azure connector and its key lister read during setup.
 */
using System;

namespace AzureModule
{
	public struct AzureSetupProperties
	{
		public TimeSpan Period;
		public TimeSpan Timeout;
		public int MinBatchSize;
		public string DevName;
		public string IotHubConn;
		public string IotDeviceKey;
	}
}
