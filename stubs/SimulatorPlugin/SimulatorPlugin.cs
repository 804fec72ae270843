// Stand-in for a hardware generation's download plug-in and its device: it downloads
// application files to a SimulatedDevice. An application file is a text file with one hardware
// element id a line, the elements the application was built for.
namespace torneTec.HostCoreServer.DownloadManagement.Plugins.Simulator
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Runtime.CompilerServices;

	using torneTec.Common.MessageHandler;
	using torneTec.HostCoreServer.DeviceListProvider;

	/// <summary>
	/// The download plug-in for simulated devices of the generation HardwareGeneration.
	/// </summary>
	[DownloadPlugin(SimulatorPlugin.HardwareGeneration)]
	public class SimulatorPlugin : IDownloadPlugin, IApplicationHandlingPlugin, IDisposable
	{
		public const string HardwareGeneration = "SIM-1";

		/// <summary>
		/// What is loaded stays with the device, so every plug-in for it sees the same list.
		/// </summary>
		private static readonly ConditionalWeakTable<SimulatedDevice, List<SimulatedApplication>> loadedByDevice = new ConditionalWeakTable<SimulatedDevice, List<SimulatedApplication>>();

		private readonly SimulatedDevice device;
		private readonly List<SimulatedApplication> loaded;
		private string sessionName;
		private IList<string> sessionElements;

		#region constructors
		public SimulatorPlugin(IDeviceLinkInfo deviceLink, object syncRoot)
		{
			device = (SimulatedDevice)deviceLink;
			loaded = loadedByDevice.GetOrCreateValue(device);
			device.Connect();
		}

		public SimulatorPlugin(IDeviceLinkInfo deviceLink, IDeviceProvider deviceProvider, object syncRoot)
			: this(deviceLink, syncRoot)
		{
		}
		#endregion

		public event EventHandler<DownloadProgressEventArgs> DownloadProgressed;
		public event EventHandler<ApplicationEventArgs> ApplicationStateChanged;

		#region IDownloadPlugin
		public string GetDeviceName()
		{
			return device.Name;
		}

		public string GetApplicationName(string applicationFile)
		{
			return Path.GetFileNameWithoutExtension(applicationFile);
		}

		public PluginActionResult StartDownloadSession(string applicationFile)
		{
			if (!device.IsAccessible)
			{
				return PluginActionResult.RequestFailed;
			}
			try
			{
				sessionElements = File.ReadAllLines(applicationFile).Select(line => line.Trim()).Where(line => line.Length > 0).ToList();
			}
			catch (Exception)
			{
				return PluginActionResult.WrongApplicationLink;
			}
			sessionName = GetApplicationName(applicationFile);
			return PluginActionResult.Success;
		}

		public void EndDownloadSession()
		{
			sessionName = null;
			sessionElements = null;
		}

		/// <summary>
		/// Elements of the application that the device lacks make the hardware changed; a device
		/// that has them all and more is changed but not shrunk.
		/// </summary>
		public PluginActionResult CheckHardwareCompatibility(ITopologyComparer comparer, out HardwareCompatibilityStates? compatibilityState)
		{
			IMessageTopologyComparer messageComparer = comparer as IMessageTopologyComparer;
			bool missing = false;
			foreach (string element in sessionElements)
			{
				if (device.Elements.Contains(element))
				{
					if (null != messageComparer)
					{
						messageComparer.OpenMatch(element);
						messageComparer.CloseMatch(element);
					}
					continue;
				}
				missing = true;
				if (null != messageComparer)
				{
					messageComparer.OpenMissing(element);
				}
				comparer.AddDifference("Message", new HardwareElementDifferenceMsg(element, true), false);
				if (null != messageComparer)
				{
					messageComparer.CloseMissing(element);
				}
			}
			List<string> added = device.Elements.Except(sessionElements).ToList();
			foreach (string element in added)
			{
				comparer.AddDifference("Message", new HardwareElementDifferenceMsg(element, false), false);
			}
			compatibilityState = missing ? HardwareCompatibilityStates.HardwareChangedCompatibility
				: added.Count > 0 ? HardwareCompatibilityStates.HardwareChangedNotShrinked : HardwareCompatibilityStates.Identical;
			return PluginActionResult.Success;
		}

		public PluginActionResult CheckApplicationConflicts(out IEnumerable<IApplication> applicationConflicts)
		{
			lock (loaded)
			{
				applicationConflicts = loaded.Where(application => application.Name != sessionName).ToList<IApplication>();
			}
			return PluginActionResult.Success;
		}

		/// <summary>
		/// Unloads what is loaded (the conflicts and an older application of the same name), then
		/// loads the session's application and starts it if asked.
		/// </summary>
		public PluginActionResult Download(DownloadTarget target, bool autoStart, DownloadProceeding proceeding, out IApplication application)
		{
			for (int progress = 25; progress <= 100; progress += 25)
			{
				if (null != DownloadProgressed)
				{
					DownloadProgressed(this, new DownloadProgressEventArgs("Downloading " + sessionName, progress));
				}
			}
			foreach (IApplication old in GetLoadedApplications())
			{
				UnloadApplication(old);
			}
			SimulatedApplication downloaded = new SimulatedApplication(sessionName);
			lock (loaded)
			{
				loaded.Add(downloaded);
			}
			Raise(downloaded, ApplicationAction.Loaded);
			if (autoStart)
			{
				StartApplication(downloaded);
			}
			EndDownloadSession();
			application = downloaded;
			return PluginActionResult.Success;
		}
		#endregion

		#region IApplicationHandlingPlugin
		public ICollection<IApplication> GetLoadedApplications()
		{
			lock (loaded)
			{
				return loaded.ToList<IApplication>();
			}
		}

		/// <summary>
		/// Looks the application up by the name the file gives it.
		/// </summary>
		public IApplication GetLoadedApplication(string applicationFile)
		{
			return Find(GetApplicationName(applicationFile));
		}

		public bool StartApplication(IApplication application)
		{
			return Change(application, false, ApplicationAction.Started);
		}

		public bool StopApplication(IApplication application)
		{
			return Change(application, true, ApplicationAction.Stopped);
		}

		public bool UnloadApplication(IApplication application)
		{
			SimulatedApplication found = Find(application.Name);
			if (null == found)
			{
				return false;
			}
			lock (loaded)
			{
				loaded.Remove(found);
			}
			Raise(found, ApplicationAction.Unloaded);
			return true;
		}
		#endregion

		public void Dispose()
		{
			device.Disconnect();
		}

		private SimulatedApplication Find(string name)
		{
			lock (loaded)
			{
				return loaded.FirstOrDefault(application => application.Name == name);
			}
		}

		/// <summary>
		/// Starts or stops a loaded application that is in the other state.
		/// </summary>
		private bool Change(IApplication application, bool running, ApplicationAction action)
		{
			SimulatedApplication found = Find(application.Name);
			if (null == found || found.Running != running)
			{
				return false;
			}
			found.Running = !running;
			Raise(found, action);
			return true;
		}

		private void Raise(IApplication application, ApplicationAction action)
		{
			if (null != ApplicationStateChanged)
			{
				ApplicationStateChanged(this, new ApplicationEventArgs(application, action));
			}
		}
	}

	/// <summary>
	/// An application loaded on a simulated device.
	/// </summary>
	public class SimulatedApplication : IApplication
	{
		public SimulatedApplication(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
		public bool Running { get; set; }
	}

	/// <summary>
	/// A hardware element that the application was built for and the device lacks, or that the
	/// device has in addition.
	/// </summary>
	public class HardwareElementDifferenceMsg : BaseMessage
	{
		public HardwareElementDifferenceMsg(string elementId, bool missing) : base(Severity.WARNING)
		{
			this.ModuleName = "SimulatorPlugin";
			this.MainModuleNumber = 211;
			this.SubModuleNumber = 99;
			this.MessageCode = 1;
			this.DialogFormat = DialogFormat.EXTENDED_DIALOG;
			this.AddParameter(elementId);
			this.AddParameter(missing ? "missing" : "added");
		}
	}
}
