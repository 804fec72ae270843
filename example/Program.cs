/*
 * Runs one download against a simulated device the way a COM client drives the download manager.
 * Main builds the device from the command line and wraps it in a SteeredDownloadManager. It prints
 * progress and application events, and downloads with a steerer that agrees to every question; if
 * an application comes back, it is started, stopped and unloaded in turn.
 */
namespace torneTec.HostCoreServer.DownloadManagement.Example
{
	using System;
	using System.Collections;
	using System.Linq;

	using torneTec.Common.MessageHandler.ComAdapter;
	using torneTec.HostCoreServer.DeviceListProvider;
	using torneTec.HostCoreServer.DownloadManagement.ComAccess;
	using torneTec.HostCoreServer.DownloadManagement.Plugins.Simulator;

	/// <summary>
	/// Downloads an application file to a simulated device as a COM client does:
	/// dotnet run --project example -- &lt;application file&gt; &lt;device element&gt;...
	/// </summary>
	public static class Program
	{
		/// <summary>
		/// Prints each question, with the compatibility messages, and answers to go on.
		/// </summary>
		private class GoOnSteerer : IDownloadSteerer
		{
			/// <summary>
			/// Lets the download go on for any incompatibility class, after printing the
			/// compatibility messages indented one level.
			/// </summary>
			public DownloadProceeding HardwareIncompatible(IncompatibilityClasses incompatibilityType, ICompatibilityMsgContainer compatibilityMsgContainer)
			{
				Console.WriteLine("Question: hardware changed ({0}); going on", incompatibilityType);
				Print(compatibilityMsgContainer.SubmitMessages(), "  ");
				return DownloadProceeding.Ok;
			}

			public bool ReloadApplication(IApplication application)
			{
				Console.WriteLine("Question: reload {0}? yes", application.Name);
				return true;
			}

			public bool UnloadConflictingApplications(IEnumerable loadedApplications)
			{
				Console.WriteLine("Question: unload {0}? yes", string.Join(", ", loadedApplications.Cast<IApplication>().Select(application => application.Name)));
				return true;
			}

			/// <summary>
			/// Walks the COM message tree depth first, each level two spaces deeper: started with
			/// an indent of two spaces, a grandchild is printed after six spaces.
			/// </summary>
			private static void Print(IList messages, string indent)
			{
				foreach (ComMessage message in messages)
				{
					Console.WriteLine(indent + message.Text);
					Print(message.Children, indent + "  ");
				}
			}
		}

		public static int Main(string[] args)
		{
			// The application file is the only required argument; with none, exit code 2 signals a
			// usage error.
			if (args.Length < 1)
			{
				Console.Error.WriteLine("usage: dotnet run --project example -- <application file> <device element>...");
				return 2;
			}
			// Every argument after the file becomes a hardware element of the device, which the
			// simulator plug-in compares with the file's lines; the device starts accessible.
			SimulatedDevice device = new SimulatedDevice("SimDevice", SimulatorPlugin.HardwareGeneration, args.Skip(1), true);
			using (SteeredDownloadManager manager = new SteeredDownloadManager(device))
			{
				manager.DownloadProgressed += progress => Console.WriteLine("Progress: {0} {1}%", progress.Status, progress.Progress);
				manager.ApplicationStateChanged += change => Console.WriteLine("Application {0}: {1}", change.Application.Name, change.Action);

				IApplication application;
				Console.WriteLine("Download result: {0}", manager.Download(args[0], DownloadTarget.Simulator, false, new GoOnSteerer(), out application));
				Console.WriteLine("Loaded: {0}", string.Join(", ", manager.GetLoadedApplications().Cast<IApplication>().Select(loaded => loaded.Name)));
				// With the simulator plug-in, stop succeeds only on a running application, so
				// Start must come first.
				if (null != application)
				{
					Console.WriteLine("Start: {0}", manager.StartApplication(application));
					Console.WriteLine("Stop: {0}", manager.StopApplication(application));
					Console.WriteLine("Unload: {0}", manager.UnloadApplication(application));
				}
			}
			// The exit code is 0 whatever the download result was.
			return 0;
		}
	}
}
