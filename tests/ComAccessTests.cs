/*
 * Drives the COM-facing download manager against simulated devices, and the message visitor on its
 * own. RecordingDownloadSteerer answers as each test sets it beforehand and records the questions
 * asked. The tests then compare those questions, the results and the events with the expected
 * sequence. Output redirects standard output inside its using block, so the visitor's delivered
 * messages can be compared line by line.
 */
namespace torneTec.HostCoreServer.DownloadManagement.Tests
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;

	using Xunit;

	using torneTec.Common.MessageHandler.ComAdapter;
	using torneTec.HostCoreServer.DeviceListProvider;
	using torneTec.HostCoreServer.DownloadManagement.ComAccess;
	using torneTec.HostCoreServer.DownloadManagement.Messages;
	using torneTec.HostCoreServer.DownloadManagement.Plugins.Simulator;

	using Com = torneTec.HostCoreServer.DownloadManagement.ComAccess;

	/// <summary>
	/// A COM client's steerer: answers as set and records each question.
	/// </summary>
	internal sealed class RecordingDownloadSteerer : IDownloadSteerer
	{
		/// <summary>
		/// Proceeding is the answer to HardwareIncompatible, Reload to ReloadApplication, and
		/// Unload to UnloadConflictingApplications; unset, they keep their default values.
		/// </summary>
		internal DownloadProceeding Proceeding;
		internal bool Reload, Unload;
		/// <summary>
		/// Each question in the order asked, as its name and argument, so a test can check the
		/// whole conversation at the end.
		/// </summary>
		internal readonly List<string> Questions = new List<string>();
		internal IList Messages;

		public DownloadProceeding HardwareIncompatible(IncompatibilityClasses incompatibilityType, ICompatibilityMsgContainer compatibilityMsgContainer)
		{
			Questions.Add("HardwareIncompatible " + incompatibilityType);
			Messages = compatibilityMsgContainer.SubmitMessages();
			return Proceeding;
		}

		public bool ReloadApplication(IApplication application)
		{
			Questions.Add("ReloadApplication " + application.Name);
			return Reload;
		}

		public bool UnloadConflictingApplications(IEnumerable loadedApplications)
		{
			// Loaded applications are joined by name, e.g. "UnloadConflictingApplications other"
			// when only other is loaded.
			Questions.Add("UnloadConflictingApplications " + string.Join(",", loadedApplications.Cast<IApplication>().Select(application => application.Name)));
			return Unload;
		}
	}

	/// <summary>
	/// Implements only the COM link interface, so the manager's constructor cannot use it as a
	/// device and throws InvalidCastException.
	/// </summary>
	internal sealed class ComOnlyLink : torneTec.HostCoreServer.DeviceListProvider.ComAccess.IDeviceLinkInfo
	{
	}

	public class ComAccessTests
	{
		[Fact]
		public void ComDownloadAsksTheClientsSteerer()
		{
			// app needs IO1 and other needs IO2; the device has CPU and IO2, so only other matches
			// it exactly.
			string app = Make.Application("app", "CPU", "IO1");
			string other = Make.Application("other", "CPU", "IO2");
			RecordingDownloadSteerer steerer = new RecordingDownloadSteerer { Proceeding = DownloadProceeding.Abort };
			using (new Output())
			using (Com.SteeredDownloadManager manager = new Com.SteeredDownloadManager(Make.Device("CPU", "IO2")))
			{
				Assert.Equal(DownloadResult.Aborted, manager.Download(app, DownloadTarget.Simulator, false, steerer));
				// The missing IO1 and the present IO2 give two messages; the text after ": " names
				// the element and how it changed.
				Assert.Equal(new[] { "IO1, missing", "IO2, added" }, steerer.Messages.Cast<ComMessage>().Select(message => message.Text.Split(": ")[1]));

				IApplication loaded;
				Assert.Equal(DownloadResult.Success, manager.Download(other, DownloadTarget.Simulator, false, steerer, out loaded));
				Assert.Equal("other", loaded.Name);
				// The same application again asks ReloadApplication, and Reload is false, so the
				// download aborts.
				Assert.Equal(DownloadResult.Aborted, manager.Download(other, DownloadTarget.Simulator, false, steerer));

				steerer.Proceeding = DownloadProceeding.Ok;
				// Hardware is now accepted, but other is loaded and Unload is false, so the
				// conflict question ends the download.
				Assert.Equal(DownloadResult.Aborted, manager.Download(app, DownloadTarget.Simulator, false, steerer));
				steerer.Unload = true;
				Assert.Equal(DownloadResult.Success, manager.Download(app, DownloadTarget.Simulator, false, steerer));
				steerer.Reload = true;
				// app is now the loaded one, so the steerer is asked ReloadApplication app instead
				// of the conflict question.
				Assert.Equal(DownloadResult.Success, manager.Download(app, DownloadTarget.Simulator, false, steerer));
			}
			// Eight questions; the first download of other asked none, because its hardware
			// matched and nothing was loaded.
			Assert.Equal(new[] { "HardwareIncompatible HardwareChangedCompatibility", "ReloadApplication other", "HardwareIncompatible HardwareChangedCompatibility", "UnloadConflictingApplications other",
				"HardwareIncompatible HardwareChangedCompatibility", "UnloadConflictingApplications other", "HardwareIncompatible HardwareChangedCompatibility", "ReloadApplication app" }, steerer.Questions);
		}

		[Fact]
		public void ComEventsAndApplicationCallsReachTheDevice()
		{
			SimulatedDevice device = new SimulatedDevice("Sim", SimulatorPlugin.HardwareGeneration, new[] { "CPU" }, false);
			string file = Make.Application("app", "CPU");
			List<int> progress = new List<int>();
			List<ApplicationAction> actions = new List<ApplicationAction>();
			// A link that is no device fails the constructor, and its finalizer must not crash.
			Assert.Throws<InvalidCastException>(() => new Com.SteeredDownloadManager(new ComOnlyLink()));
			// Collecting and waiting for finalizers runs the half-built manager's finalizer within
			// this test, so a crash there fails it.
			GC.Collect();
			GC.WaitForPendingFinalizers();
			using (new Output())
			{
				// true makes the manager recoverable: it fails while the device is inaccessible
				// and succeeds with the same instance afterwards.
				Com.SteeredDownloadManager manager = new Com.SteeredDownloadManager(device, true);
				manager.DownloadProgressed += args => progress.Add(args.Progress);
				manager.ApplicationStateChanged += args => actions.Add(args.Action);
				Assert.Equal(DownloadResult.Error, manager.Download(file, DownloadTarget.Simulator, false, new RecordingDownloadSteerer()));
				device.MakeAccessible();
				Assert.Equal(DownloadResult.Success, manager.Download(file, DownloadTarget.Simulator, false, new RecordingDownloadSteerer()));

				IApplication application = manager.GetLoadedApplication(file);
				Assert.Equal(new[] { application }, manager.GetLoadedApplications().Cast<IApplication>());
				// With autoStart false the download reports only Loaded; Started, Stopped and
				// Unloaded come from these three calls.
				Assert.True(manager.StartApplication(application));
				Assert.True(manager.StopApplication(application));
				Assert.True(manager.UnloadApplication(application));
				manager.Dispose();
			}
			Assert.Equal(100, progress.Last());
			Assert.Equal(new[] { ApplicationAction.Loaded, ApplicationAction.Started, ApplicationAction.Stopped, ApplicationAction.Unloaded }, actions);
			Assert.Equal(0, device.Connections);
		}

		[Fact]
		public void ComparisonVisitorNestsMessagesUnderTheElementsOpenedAfterThem()
		{
			MessageComparisonVisitor visitor = new MessageComparisonVisitor();
			// No message precedes this element, so InitTargetSystemFailedMsg is delivered at the
			// top level.
			visitor.OpenMatch("early");
			visitor.AddDifference("Message", new InitTargetSystemFailedMsg(), false);
			visitor.CloseMatch("early");
			visitor.AddDifference("Message", new DownloadAbortedMsg(), false);
			// DownloadFailedMsg is delivered under DownloadAbortedMsg, the message added just
			// before this element opened.
			visitor.OpenMissing("missing");
			visitor.AddDifference("Message", new DownloadFailedMsg(), false);
			visitor.CloseMissing("missing");
			// Added with true and followed only by an empty element, CheckingCompatibilityMsg is
			// left out of the tree; CheckingHardwareStatusMsg, also true, is kept because a child
			// follows it.
			visitor.AddDifference("Message", new CheckingCompatibilityMsg(), true);
			visitor.OpenMatch("empty");
			visitor.CloseMatch("empty");
			visitor.AddDifference("Message", new CheckingHardwareStatusMsg(), true);
			visitor.OpenMatch("filled");
			visitor.AddDifference("Message", new DownloadSucceededMsg(), false);
			visitor.AddDifference("Ignored", 1);
			visitor.CloseMatch("filled");

			string[] tree = { "InitTargetSystemFailedMsg", "DownloadAbortedMsg", "  DownloadFailedMsg", "CheckingHardwareStatusMsg", "  DownloadSucceededMsg" };
			using (Output output = new Output())
			{
				// A second submission delivers the same tree, not the children twice.
				visitor.SubmitMessages();
				visitor.SubmitMessages();
				Assert.Equal(tree.Concat(tree), output.Lines);
			}
		}
	}
}
