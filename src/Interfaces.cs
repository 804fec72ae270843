namespace torneTec.HostCoreServer.DownloadManagement
{
	using System;
	using System.Collections.Generic;

	using torneTec.Common.Foundation.BasicDataStructureInterfaces;
	using torneTec.HostCoreServer.DeviceListProvider;

	#region enums
	/// <summary>
	/// Outcome of a download.
	/// </summary>
	public enum DownloadResult
	{
		Success,
		Aborted,
		Error
	}

	/// <summary>
	/// Either the offline simulator or hard real-time hardware.
	/// </summary>
	public enum DownloadTarget
	{
		Simulator,
		Hardware
	}

	/// <summary>
	/// Whether a download goes on.
	/// </summary>
	public enum DownloadProceeding
	{
		Ok,
		Abort
	}

	/// <summary>
	/// The kinds of hardware change that the client is asked about.
	/// </summary>
	[Flags]
	public enum IncompatibilityClasses
	{
		HardwareChangedCompatibility = 1,
		HardwareChangedNotShrinked = 2
	}

	/// <summary>
	/// How the device's hardware compares with the one the application was built for.
	/// </summary>
	[Flags]
	public enum HardwareCompatibilityStates
	{
		Identical = 0,
		HardwareChangedCompatibility = 1,
		HardwareChangedNotShrinked = 2,
		RedundancyLossPossibleCompatibility = 4
	}

	/// <summary>
	/// What happened to an application.
	/// </summary>
	public enum ApplicationAction
	{
		Loaded,
		Started,
		Stopped,
		Unloaded
	}
	#endregion

	#region event arguments
	/// <summary>
	/// Progress of a download.
	/// </summary>
	public class DownloadProgressEventArgs : EventArgs
	{
		/// <param name="status">What the download is doing.</param>
		/// <param name="progress">Percent done.</param>
		public DownloadProgressEventArgs(string status, int progress)
		{
			Status = status;
			Progress = progress;
		}

		public string Status { get; private set; }
		public int Progress { get; private set; }
	}

	/// <summary>
	/// A change of an application's state.
	/// </summary>
	public class ApplicationEventArgs : EventArgs
	{
		public ApplicationEventArgs(IApplication application, ApplicationAction action)
		{
			Application = application;
			Action = action;
		}

		public IApplication Application { get; private set; }
		public ApplicationAction Action { get; private set; }
	}
	#endregion

	#region interfaces
	/// <summary>
	/// An application on a device.
	/// </summary>
	public interface IApplication
	{
		string Name { get; }
	}

	/// <summary>
	/// Downloads applications to one device. The factory's callers own and dispose it.
	/// </summary>
	public interface IDownloadManager : IDisposable
	{
		DownloadResult Download(string applicationFile, DownloadTarget target, bool autoStart, ISteerer steerer, ITopologyComparer comparer);
		DownloadResult Download(string applicationFile, DownloadTarget target, bool autoStart, ISteerer steerer, ITopologyComparer comparer, out IApplication application);
		event EventHandler<DownloadProgressEventArgs> DownloadProgressed;
	}

	/// <summary>
	/// Lists, starts, stops and unloads the applications loaded on a device.
	/// </summary>
	public interface IApplicationHandling
	{
		event EventHandler<ApplicationEventArgs> ApplicationStateChanged;
		ICollection<IApplication> GetApplications();
		ICollection<IApplication> GetLoadedApplications();
		IApplication GetLoadedApplication(string application);
		bool StartApplication(IApplication application);
		bool StopApplication(IApplication application);
		bool UnloadApplication(IApplication application);
	}

	/// <summary>
	/// Makes download managers for devices.
	/// </summary>
	public interface IDownloadManagerFactory
	{
		IDownloadManager GetDownloadManager(IDeviceLinkInfo deviceLink);
		IDownloadManager GetDownloadManager(IDeviceLinkInfo deviceLink, bool recoverable);
	}
	#endregion
}
