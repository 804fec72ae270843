/*
 * Defines the COM face of the download manager: its calls, the event sinks and the steerer a
 * client implements. It uses non-generic collections, and reaches the shared enums and
 * IApplication through the Common alias. Event arguments come as interfaces with small read-only
 * implementations, and the two delegates give listeners the same shapes as the event source
 * methods.
 */
namespace torneTec.HostCoreServer.DownloadManagement.ComAccess
{
	using System.Collections;

	using Common = torneTec.HostCoreServer.DownloadManagement;

	#region interfaces
	/// <summary>
	/// What COM clients call on the download manager.
	/// </summary>
	public interface IDownloadManager
	{
		Common.DownloadResult Download(string applicationFile, Common.DownloadTarget target, bool autoStart, IDownloadSteerer steerer);
		/// <summary>
		/// Like the other overload, but also hands back the application it concerns; the example
		/// checks it for null before use.
		/// </summary>
		Common.DownloadResult Download(string applicationFile, Common.DownloadTarget target, bool autoStart, IDownloadSteerer steerer, out Common.IApplication application);
		IEnumerable GetLoadedApplications();
		/// <summary>
		/// Takes an application file rather than an application name.
		/// </summary>
		Common.IApplication GetLoadedApplication(string applicationFile);
		bool StartApplication(Common.IApplication application);
		bool StopApplication(Common.IApplication application);
		bool UnloadApplication(Common.IApplication application);
	}

	/// <summary>
	/// The events COM clients get.
	/// </summary>
	public interface IDownloadManagerEventSources
	{
		void DownloadProgressed(IDownloadProgressEventArgs args);
		void ApplicationStateChanged(IApplicationStateChangedEventArgs args);
	}

	/// <summary>
	/// Answers the download manager's questions for a COM client.
	/// </summary>
	public interface IDownloadSteerer
	{
		/// <summary>
		/// Gets the incompatibility flags and a container from which the matching messages are
		/// pulled, as ComMessage objects, when the client asks.
		/// </summary>
		Common.DownloadProceeding HardwareIncompatible(Common.IncompatibilityClasses incompatibilityType, ICompatibilityMsgContainer compatibilityMsgContainer);
		bool ReloadApplication(Common.IApplication application);
		bool UnloadConflictingApplications(IEnumerable loadedApplications);
	}

	/// <summary>
	/// Hands the steerer the compatibility warnings as COM messages.
	/// </summary>
	public interface ICompatibilityMsgContainer
	{
		IList SubmitMessages();
	}

	public interface IDownloadProgressEventArgs
	{
		string Status { get; }
		int Progress { get; }
	}

	public interface IApplicationStateChangedEventArgs
	{
		Common.IApplication Application { get; }
		Common.ApplicationAction Action { get; }
	}
	#endregion

	#region delegates
	public delegate void DownloadProgressedEventListener(IDownloadProgressEventArgs args);
	public delegate void ApplicationStateChangedEventListener(IApplicationStateChangedEventArgs args);
	#endregion

	#region event arguments
	/// <summary>
	/// Shares its name with the DownloadManagement event argument class but has no EventArgs base;
	/// inside this namespace the unqualified name means this one.
	/// </summary>
	public class DownloadProgressEventArgs : IDownloadProgressEventArgs
	{
		public DownloadProgressEventArgs(string status, int progress)
		{
			Status = status;
			Progress = progress;
		}

		public string Status { get; private set; }
		public int Progress { get; private set; }
	}

	public class ApplicationStateEventArgs : IApplicationStateChangedEventArgs
	{
		public ApplicationStateEventArgs(Common.IApplication application, Common.ApplicationAction action)
		{
			Application = application;
			Action = action;
		}

		public Common.IApplication Application { get; private set; }
		public Common.ApplicationAction Action { get; private set; }
	}
	#endregion
}
