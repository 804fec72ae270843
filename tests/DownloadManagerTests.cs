/*
 * Checks the download manager end to end through DownloadManagerFactory, mostly on simulated
 * devices from Make.Device and files written by Make.Application. Each download runs with a
 * RecordingSteerer, whose answers a test sets by query name beforehand and whose recorded queries
 * it checks afterwards. A query with no answer set throws inside the download, which turns it into
 * an Error result. Output captures the delivered messages, so the tests can compare their names
 * and nesting. The final theory uses ScriptedPlugin to reach plug-in failures that the simulator
 * does not produce.
 */
namespace torneTec.HostCoreServer.DownloadManagement.Tests
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;

	using Xunit;

	using torneTec.HostCoreServer.DeviceListProvider;
	using torneTec.HostCoreServer.DownloadManagement.Plugins;
	using torneTec.HostCoreServer.DownloadManagement.Plugins.Simulator;

	public class DownloadManagerTests
	{
		/// <summary>
		/// xUnit creates a new instance of the test class for each test, so every test gets its own
		/// factory.
		/// </summary>
		private readonly DownloadManagerFactory factory = new DownloadManagerFactory();

		private static DownloadResult Download(IDownloadManager manager, string file, RecordingSteerer steerer)
		{
			// Simulator target and no autostart; each download gets its own visitor.
			return manager.Download(file, DownloadTarget.Simulator, false, steerer, new MessageComparisonVisitor());
		}

		[Fact]
		public void DeviceWithoutPluginFailsToInitializeAndToDownload()
		{
			SimulatedDevice device = new SimulatedDevice("Sim", "NO-PLUGIN", new[] { "CPU" }, true);
			using (Output output = new Output())
			using (IDownloadManager manager = factory.GetDownloadManager(device))
			{
				// No plug-in is registered for the NO-PLUGIN generation, so the download fails
				// without a session: no DownloadStartedMsg2 line appears among the four.
				Assert.Equal(DownloadResult.Error, Download(manager, Make.Application("app", "CPU"), new RecordingSteerer()));
				// Without a plug-in the loaded list is null, not empty.
				Assert.Null(((IApplicationHandling)manager).GetLoadedApplications());
				Assert.Equal(new[] { "MissingPluginMsg: NO-PLUGIN", "InitTargetSystemFailedMsg", "ConnectionFailedMsg", "ConnectionFailedMsg" }, output.Lines);
			}
		}

		[Fact]
		public void DownloadToIdenticalHardwareLoadsStartsAndReportsProgress()
		{
			string file = Make.Application("app", "CPU", "IO");
			List<int> progress = new List<int>();
			List<ApplicationAction> actions = new List<ApplicationAction>();
			using (Output output = new Output())
			using (IDownloadManager manager = factory.GetDownloadManager(Make.Device("CPU", "IO")))
			{
				// A subscriber that throws does not keep the progress from the next one.
				manager.DownloadProgressed += (sender, e) => { throw new InvalidOperationException(); };
				manager.DownloadProgressed += (sender, e) => progress.Add(e.Progress);
				((IApplicationHandling)manager).ApplicationStateChanged += (sender, e) => actions.Add(e.Action);
				IApplication application;
				// Hardware target with autostart true loads and then starts the application. No
				// question is asked, since an unanswered one would have ended in Error.
				Assert.Equal(DownloadResult.Success, manager.Download(file, DownloadTarget.Hardware, true, new RecordingSteerer(), new MessageComparisonVisitor(), out application));

				Assert.Equal("app", application.Name);
				Assert.Equal(new[] { ApplicationAction.Loaded, ApplicationAction.Started }, actions);
				Assert.Equal(100, progress.Last());
				// The session's messages are nested one level under DownloadStartedMsg2, which
				// names the file and the device.
				Assert.Equal(new[] { "DownloadStartedMsg2: " + file + ", Sim", "  CheckingCompatibilityMsg", "  CheckingHardwareStatusMsg", "  DownloadingBinaryMsg", "  DownloadSucceededMsg" }, output.Lines);
			}
		}

		[Fact]
		public void ChangedHardwareAsksTheSteererWhetherToGoOn()
		{
			string file = Make.Application("app", "CPU", "IO1");
			RecordingSteerer steerer = new RecordingSteerer();
			using (Output output = new Output())
			{
				// Answers are keyed by query name; both managers share this steerer, so Queries
				// collects the questions of both downloads.
				steerer.Answers["HardwareCompatibilityWarning"] = DownloadProceeding.Abort;
				using (IDownloadManager shrunk = factory.GetDownloadManager(Make.Device("CPU")))
				{
					// The device lacks IO1, which the application needs, so the hardware question
					// is asked and answered Abort.
					Assert.Equal(DownloadResult.Aborted, Download(shrunk, file, steerer));
					Assert.Empty(((IApplicationHandling)shrunk).GetLoadedApplications());
				}
				Assert.Contains("  DownloadAbortedMsg", output.Lines);

				steerer.Answers["HardwareCompatibilityWarning"] = DownloadProceeding.Ok;
				// IO2 is added and nothing the application needs is missing.
				using (IDownloadManager grown = factory.GetDownloadManager(Make.Device("CPU", "IO1", "IO2")))
				{
					Assert.Equal(DownloadResult.Success, Download(grown, file, steerer));
					Assert.NotNull(((IApplicationHandling)grown).GetLoadedApplication(file));
				}
			}
			// Losing an element is asked as HardwareChangedCompatibility, and only gaining one as
			// HardwareChangedNotShrinked; both queries also pass the application name.
			Assert.Equal(new object[] { IncompatibilityClasses.HardwareChangedCompatibility, "app" }, steerer.Queries[0].Value);
			Assert.Equal(new object[] { IncompatibilityClasses.HardwareChangedNotShrinked, "app" }, steerer.Queries[1].Value);
		}

		[Fact]
		public void LoadedApplicationIsReplacedOnlyWhenTheSteererAgrees()
		{
			string file = Make.Application("app", "CPU");
			RecordingSteerer steerer = new RecordingSteerer();
			using (Output output = new Output())
			using (IDownloadManager manager = factory.GetDownloadManager(Make.Device("CPU")))
			{
				// Nothing is loaded yet, so no question is asked.
				Assert.Equal(DownloadResult.Success, Download(manager, file, steerer));
				IApplication loaded = ((IApplicationHandling)manager).GetLoadedApplication(file);

				// A steerer that fails to answer fails the download with a message.
				Assert.Equal(DownloadResult.Error, Download(manager, file, steerer));
				// Answers has no ApplicationAlreadyLoaded entry, so Query records the question and
				// then throws; the download ends in Error with DownloadFailedMsg last.
				Assert.Equal("  DownloadFailedMsg", output.Lines.Last());

				steerer.Answers["ApplicationAlreadyLoaded"] = false;
				Assert.Equal(DownloadResult.Aborted, Download(manager, file, steerer));
				// Queries[0] comes from the failed attempt, because Query records before it looks
				// up the answer; its first argument is the loaded instance.
				Assert.Same(loaded, steerer.Queries[0].Value[0]);
				Assert.Same(loaded, ((IApplicationHandling)manager).GetLoadedApplication(file));

				steerer.Answers["ApplicationAlreadyLoaded"] = true;
				Assert.Equal(DownloadResult.Success, Download(manager, file, steerer));
				// Agreeing replaces the old instance with a new one, which is the only one loaded.
				Assert.NotSame(loaded, ((IApplicationHandling)manager).GetLoadedApplications().Single());
			}
		}

		[Fact]
		public void ConflictingApplicationIsUnloadedOnlyWhenTheSteererAgrees()
		{
			string first = Make.Application("first", "CPU");
			string second = Make.Application("second", "CPU");
			RecordingSteerer steerer = new RecordingSteerer();
			using (new Output())
			using (IDownloadManager manager = factory.GetDownloadManager(Make.Device("CPU")))
			{
				IApplicationHandling handling = (IApplicationHandling)manager;
				Assert.Equal(DownloadResult.Success, Download(manager, first, steerer));

				// A different application is loaded, so ApplicationConflictWarning is asked, with
				// the conflicting applications as its first argument.
				steerer.Answers["ApplicationConflictWarning"] = false;
				Assert.Equal(DownloadResult.Aborted, Download(manager, second, steerer));
				Assert.Equal(new[] { "first" }, handling.GetLoadedApplications().Select(application => application.Name));
				Assert.Equal(new[] { "first" }, ((IEnumerable<IApplication>)steerer.Queries[0].Value[0]).Select(application => application.Name));

				steerer.Answers["ApplicationConflictWarning"] = true;
				Assert.Equal(DownloadResult.Success, Download(manager, second, steerer));
				// Agreeing unloads first, so only second remains.
				Assert.Equal(new[] { "second" }, handling.GetLoadedApplications().Select(application => application.Name));
			}
		}

		[Fact]
		public void UnreadableFileAndBadArgumentsFail()
		{
			using (Output output = new Output())
			using (IDownloadManager manager = factory.GetDownloadManager(Make.Device("CPU")))
			{
				// The random directory is never created, so the file cannot exist.
				string missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "missing.app");
				Assert.Equal(DownloadResult.Error, Download(manager, missing, new RecordingSteerer()));
				// The session starts and then fails on the build result; both failure messages are
				// nested under DownloadStartedMsg2.
				Assert.Equal(new[] { "DownloadStartedMsg2: " + missing + ", Sim", "  InitBuildResultFailedMsg", "  DownloadFailedMsg" }, output.Lines);

				// Bad arguments throw rather than return Error. A null steerer throws even with a
				// file that would otherwise end in Error.
				Assert.Throws<ArgumentException>(() => Download(manager, "", new RecordingSteerer()));
				Assert.Throws<ArgumentNullException>(() => Download(manager, missing, null));
			}
		}

		[Fact]
		public void LoadedApplicationsAreStartedStoppedAndUnloaded()
		{
			string file = Make.Application("app", "CPU");
			SimulatedDevice device = Make.Device("CPU");
			List<ApplicationAction> actions = new List<ApplicationAction>();
			using (new Output())
			using (IDownloadManager loader = factory.GetDownloadManager(device))
			using (IDownloadManager manager = factory.GetDownloadManager(device))
			{
				Assert.Equal(DownloadResult.Success, Download(loader, file, new RecordingSteerer()));
				// What is loaded stays with the device, so another manager for it sees it.
				IApplicationHandling handling = (IApplicationHandling)manager;
				// The handler is subscribed after the other manager's download, so Loaded is not
				// seen here.
				handling.ApplicationStateChanged += (sender, e) => actions.Add(e.Action);
				IApplication application = handling.GetLoadedApplication(file);
				Assert.Equal(new[] { application }, handling.GetApplications());

				Assert.True(handling.StartApplication(application));
				// A repeated call in the same state returns false and, as the action list shows,
				// raises no event.
				Assert.False(handling.StartApplication(application));
				Assert.True(handling.StopApplication(application));
				Assert.False(handling.StopApplication(application));
				Assert.True(handling.UnloadApplication(application));
				Assert.False(handling.UnloadApplication(application));
				Assert.Empty(handling.GetLoadedApplications());
				Assert.Equal(new[] { ApplicationAction.Started, ApplicationAction.Stopped, ApplicationAction.Unloaded }, actions);
			}
		}

		[Fact]
		public void RecoverableManagerLoadsThePluginOnceTheDeviceIsAccessible()
		{
			// false keeps the device inaccessible until MakeAccessible is called.
			SimulatedDevice device = new SimulatedDevice("Sim", SimulatorPlugin.HardwareGeneration, new[] { "CPU" }, false);
			string file = Make.Application("app", "CPU");
			List<ApplicationAction> actions = new List<ApplicationAction>();
			using (Output output = new Output())
			using (IDownloadManager shared = factory.GetDownloadManager(device))
			using (IDownloadManager recoverable = factory.GetDownloadManager(device, true))
			{
				((IApplicationHandling)recoverable).ApplicationStateChanged += (sender, e) => actions.Add(e.Action);
				Assert.Equal(DownloadResult.Error, Download(recoverable, file, new RecordingSteerer()));
				// Only these two top-level lines are delivered, and no session is started.
				Assert.Equal(new[] { "InitTargetSystemFailedMsg", "ConnectionFailedMsg" }, output.Lines);

				device.MakeAccessible();
				// The recoverable manager tries again and succeeds; with autostart false it
				// reports only Loaded.
				Assert.Equal(DownloadResult.Success, Download(recoverable, file, new RecordingSteerer()));
				Assert.Equal(new[] { ApplicationAction.Loaded }, actions);
				// The manager made without recovery still fails after the device has become
				// accessible.
				Assert.Equal(DownloadResult.Error, Download(shared, file, new RecordingSteerer()));
			}
		}

		[Fact]
		public void DisposeReleasesThePluginAndTheDeviceProvider()
		{
			SimulatedDevice device = Make.Device("CPU");
			using (new Output())
			{
				IDownloadManager shared = factory.GetDownloadManager(device);
				IDownloadManager recoverable = factory.GetDownloadManager(device, true);
				// The two managers on one device hold three connections between them.
				Assert.Equal(3, device.Connections);
				shared.Dispose();
				recoverable.Dispose();
				// A second Dispose is accepted and releases nothing more: the count ends at zero,
				// not below it.
				recoverable.Dispose();
			}
			Assert.Equal(0, device.Connections);
		}

		[Theory]
		[InlineData(PluginActionResult.RequestFailed, PluginActionResult.Success, HardwareCompatibilityStates.Identical, PluginActionResult.Success, "  InitTargetSystemFailedMsg")]
		[InlineData(PluginActionResult.Success, PluginActionResult.RequestFailed, HardwareCompatibilityStates.Identical, PluginActionResult.Success, "    CompatibilityCheckErrorMsg")]
		[InlineData(PluginActionResult.Success, PluginActionResult.Success, null, PluginActionResult.Success, "    CompatibilityCheckErrorMsg")]
		[InlineData(PluginActionResult.Success, PluginActionResult.Success, HardwareCompatibilityStates.RedundancyLossPossibleCompatibility, PluginActionResult.Success, "  IncompatibilityErrorMsg")]
		[InlineData(PluginActionResult.Success, PluginActionResult.Success, HardwareCompatibilityStates.Identical, PluginActionResult.RequestFailed, "    HardwareStatusCheckErrorMsg")]
		[InlineData(PluginActionResult.Success, PluginActionResult.Success, HardwareCompatibilityStates.Identical, PluginActionResult.Success, "    DownloadFailedMsg")]
		public void PluginFailuresEndTheSessionWithAnError(PluginActionResult session, PluginActionResult compatibility, HardwareCompatibilityStates? state, PluginActionResult conflicts, string message)
		{
			// The plug-in's answers are static and shared between cases; the assembly runs tests
			// one at a time.
			ScriptedPlugin.SessionResult = session;
			ScriptedPlugin.CompatibilityResult = compatibility;
			ScriptedPlugin.State = state;
			ScriptedPlugin.ConflictResult = conflicts;
			// The scripted generation selects ScriptedPlugin. "app" names no real file, and the
			// scripted plug-in takes it as it is.
			SimulatedDevice device = new SimulatedDevice("Scripted", ScriptedPlugin.Generation, new string[0], true);
			using (Output output = new Output())
			using (IDownloadManager manager = factory.GetDownloadManager(device))
			{
				// The steerer has no answers: a question would fail the download with an exception.
				Assert.Equal(DownloadResult.Error, Download(manager, "app", new RecordingSteerer()));
				// Session and incompatibility failures appear one indent deeper than the top, and
				// the other failures two. RedundancyLossPossibleCompatibility ends in
				// IncompatibilityErrorMsg without asking anything, and a successful check with a
				// null state counts as a check error.
				Assert.Contains(message, output.Lines);
				// The session is ended in every case, even when starting it failed.
				Assert.True(ScriptedPlugin.SessionEnded);
			}
		}
	}
}
