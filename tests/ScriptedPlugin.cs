/*
 * Supplies a download plug-in whose results come from static fields that the tests set before each
 * download. The attribute ties it to the SCRIPTED generation, so a device of that generation is
 * served by this plug-in. The session, compatibility and conflict steps return the scripted
 * results, the download step always fails, and the application calls do nothing.
 */
namespace torneTec.HostCoreServer.DownloadManagement.Tests
{
	using System;
	using System.Collections.Generic;

	using torneTec.HostCoreServer.DeviceListProvider;
	using torneTec.HostCoreServer.DownloadManagement.Plugins;

	/// <summary>
	/// A plug-in of the tests' own generation whose answers the test sets, for the branches that
	/// the simulated device cannot reach.
	/// </summary>
	[DownloadPlugin(Generation)]
	public class ScriptedPlugin : IDownloadPlugin, IApplicationHandlingPlugin
	{
		internal const string Generation = "SCRIPTED";
		/// <summary>
		/// These are static because the manager, not the test, creates the plug-in instance; the
		/// theory sets them before each case.
		/// </summary>
		internal static PluginActionResult SessionResult, CompatibilityResult, ConflictResult;
		internal static HardwareCompatibilityStates? State;
		/// <summary>
		/// Cleared when a session starts and set when it ends, so after a download it tells whether
		/// the last session was ended.
		/// </summary>
		internal static bool SessionEnded;

		public ScriptedPlugin(IDeviceLinkInfo deviceLink, object syncRoot)
		{
		}

		/// <summary>
		/// The empty accessors keep no handlers, so this plug-in never raises progress or state
		/// events.
		/// </summary>
		public event EventHandler<DownloadProgressEventArgs> DownloadProgressed { add { } remove { } }
		public event EventHandler<ApplicationEventArgs> ApplicationStateChanged { add { } remove { } }

		public string GetDeviceName() { return "Scripted"; }
		public string GetApplicationName(string applicationFile) { return applicationFile; }
		public PluginActionResult StartDownloadSession(string applicationFile) { SessionEnded = false; return SessionResult; }
		public void EndDownloadSession() { SessionEnded = true; }

		public PluginActionResult CheckHardwareCompatibility(ITopologyComparer comparer, out HardwareCompatibilityStates? compatibilityState)
		{
			compatibilityState = State;
			return CompatibilityResult;
		}

		public PluginActionResult CheckApplicationConflicts(out IEnumerable<IApplication> applicationConflicts)
		{
			// No conflicts are ever reported, so the steerer is never asked about them.
			applicationConflicts = new IApplication[0];
			return ConflictResult;
		}

		public PluginActionResult Download(DownloadTarget target, bool autoStart, DownloadProceeding proceeding, out IApplication application)
		{
			application = null;
			return PluginActionResult.RequestFailed;
		}

		public ICollection<IApplication> GetLoadedApplications() { return new IApplication[0]; }
		public IApplication GetLoadedApplication(string applicationFile) { return null; }
		public bool StartApplication(IApplication application) { return false; }
		public bool StopApplication(IApplication application) { return false; }
		public bool UnloadApplication(IApplication application) { return false; }
		public void Dispose() { }
	}
}
