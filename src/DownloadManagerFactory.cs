/*
 * Hands out a new backend SteeredDownloadManager for a device link on every call. The recoverable
 * flag is passed through when the caller supplies it.
 */
namespace torneTec.HostCoreServer.DownloadManagement
{
	using torneTec.HostCoreServer.DeviceListProvider;
	using DLP = torneTec.HostCoreServer.DeviceListProvider;

	public class DownloadManagerFactory : IDownloadManagerFactory
	{
		#region IDownloadManagerFactory Members
		public IDownloadManager GetDownloadManager(IDeviceLinkInfo deviceLink)
		{
			return new SteeredDownloadManager(deviceLink);
		}

		public IDownloadManager GetDownloadManager(IDeviceLinkInfo deviceLink, bool recoverable)
		{
			return new SteeredDownloadManager(deviceLink, recoverable);
		}

		#endregion
	}
}
