namespace torneTec.HostCoreServer.DownloadManagement.Plugins
{
	using System;
	using System.Collections.Generic;

	using torneTec.HostCoreServer.DeviceListProvider;

	/// <summary>
	/// Outcome of a plug-in's request.
	/// </summary>
	public enum PluginActionResult
	{
		Success,
		RequestFailed,
		WrongApplicationLink
	}

	/// <summary>
	/// Marks a download plug-in with the hardware generation it serves. Two attributes for the
	/// same generation are equal, so the plug-in is found by a new attribute.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class DownloadPluginAttribute : Attribute
	{
		private readonly string hardwareGeneration;

		public DownloadPluginAttribute(string hardwareGeneration)
		{
			this.hardwareGeneration = hardwareGeneration;
		}

		public string HardwareGeneration
		{
			get { return hardwareGeneration; }
		}
	}

	/// <summary>
	/// Downloads applications to the devices of one hardware generation.
	/// </summary>
	public interface IDownloadPlugin : IDisposable
	{
		event EventHandler<DownloadProgressEventArgs> DownloadProgressed;
		string GetDeviceName();
		string GetApplicationName(string applicationFile);
		PluginActionResult StartDownloadSession(string applicationFile);
		void EndDownloadSession();
		PluginActionResult CheckHardwareCompatibility(ITopologyComparer comparer, out HardwareCompatibilityStates? compatibilityState);
		PluginActionResult CheckApplicationConflicts(out IEnumerable<IApplication> applicationConflicts);
		PluginActionResult Download(DownloadTarget target, bool autoStart, DownloadProceeding proceeding, out IApplication application);
	}

	/// <summary>
	/// Lists, starts, stops and unloads the applications loaded on the device.
	/// </summary>
	public interface IApplicationHandlingPlugin
	{
		event EventHandler<ApplicationEventArgs> ApplicationStateChanged;
		ICollection<IApplication> GetLoadedApplications();
		IApplication GetLoadedApplication(string applicationFile);
		bool StartApplication(IApplication application);
		bool StopApplication(IApplication application);
		bool UnloadApplication(IApplication application);
	}
}
