/*
 * Exposes the download backend to COM clients. Each call is forwarded to a backend manager built
 * for one device link, and backend events are raised again as COM events with COM-side argument
 * objects. For a download, a new MessageComparisonVisitor is handed to the backend together with a
 * SteererAdapter. The adapter turns the named queries it receives into calls on the client's
 * IDownloadSteerer. For a hardware incompatibility query, the steerer gets a
 * CompatibilityMsgContainer that holds the same visitor, so it can pull the collected messages as
 * ComMessage objects. Dispose releases the backend; the finalizer does the same if Dispose was
 * never called.
 */
namespace torneTec.HostCoreServer.DownloadManagement.ComAccess
{
	using System;
	using System.Collections;
	using System.Runtime.InteropServices;
	using System.Threading;

	using torneTec.Common.Foundation.BasicDataStructureInterfaces;
	using torneTec.HostCoreServer.DeviceListProvider;
	using torneTec.Common.MessageHandler;
	using torneTec.Common.MessageHandler.ComAdapter;
	using torneTec.Common.MessageHandler.MessageWrapper;

	using Common = torneTec.HostCoreServer.DownloadManagement;
	using COM = torneTec.HostCoreServer.DownloadManagement.ComAccess;
	using Msgs = torneTec.HostCoreServer.DownloadManagement.Messages;

	/// <summary>
	/// COM clients see IDownloadManager as the default interface and receive events through
	/// IDownloadManagerEventSources. No class interface is generated, so members reach COM only
	/// through those interfaces.
	/// </summary>
	[ComDefaultInterface(typeof(IDownloadManager))]
	[ClassInterface(ClassInterfaceType.None)]
	[ComSourceInterfaces(typeof(COM.IDownloadManagerEventSources))]	
	public class SteeredDownloadManager : COM.IDownloadManager, IDisposable
	{
		#region comadapter specifics
		// messages
		private const string MODULE_NAME = "DownloadManager";
		/// <summary>
		/// The main and sub module numbers, together with MODULE_NAME, tag the message wrapper
		/// opened in CompatibilityMsgContainer.SubmitMessages.
		/// </summary>
		private const int	 MODULE_MAIN_NR	= 211;
		private const int	 MODULE_SUB_NR = 48;

		/// <summary>
		/// Bridges the ISteerer protocol used by the backend to the client's IDownloadSteerer,
		/// mapping each query name to one steerer method.
		/// </summary>
		internal class SteererAdapter : ISteerer
		{
			#region member fields
			private readonly IDownloadSteerer downloadSteerer;
			private readonly CompatibilityMsgContainer compatibilityMsgContainer;
			#endregion

			#region constructor
			internal SteererAdapter(IDownloadSteerer downloadSteerer, CompatibilityMsgContainer compatibilityMsgContainer)
			{
				this.downloadSteerer = downloadSteerer;
				this.compatibilityMsgContainer = compatibilityMsgContainer;
			}
			#endregion

			#region Member Implementation: ISteerer
			public object Query(string name, params object[] args)
			{
				// The result is boxed as object. Any name not listed gets false. Each case casts
				// its arguments by position, so a too-short array or a wrong type throws instead
				// of falling back to false.
				switch (name) 
				{
					case "HardwareCompatibilityWarning":
						Common.IncompatibilityClasses incompatibilityType = (Common.IncompatibilityClasses)args[0];
						string hardwareElementId = (string)args[1];
						// The steerer receives the message container rather than the messages
						// themselves, so it collects them only if it asks.
						return downloadSteerer.HardwareIncompatible(incompatibilityType, compatibilityMsgContainer);
					
					case "ApplicationAlreadyLoaded":
						Common.IApplication application = (Common.IApplication)args[0];
						return downloadSteerer.ReloadApplication(application);
					
					case "ApplicationConflictWarning":
						IEnumerable loadedApplications = (IEnumerable)args[0];
						return downloadSteerer.UnloadConflictingApplications(loadedApplications);

					default:
						return false;
				}
			}

			public object QueryValue(string name, ICollection args)
			{
				// The collection is copied into an object array so it reaches Query in the same
				// shape as a params call.
				return Query(name, new ArrayList(args).ToArray());
			}

			/// <summary>
			/// Spreads the collection into the params array, as the overload without a parent does.
			/// </summary>
			public object QueryValue(ISteerer parentSteerer, string name, ICollection args)
			{
				if (null == parentSteerer)
					throw new ArgumentNullException("parentSteerer");
				return parentSteerer.Query(name, new ArrayList(args).ToArray());
			}

			public void Trace(ISteerer parentSteerer, string name, params object[] args)
			{
				return;
			}

			public void Trace(string name, params object[] args)
			{
				return;
			}

			public void Info(ISteerer parentSteerer, string name, params object[] args)
			{
				return;
			}

			public void Info(string name, params object[] args)
			{
				return;
			}

			public void Error(ISteerer parentSteerer, string name, params object[] args)
			{
				return;
			}

			public void Error(string name, params object[] args)
			{
				return;
			}

			public void Warning(ISteerer parentSteerer, string name, params object[] args)
			{
				return;
			}

			public void Warning(string name, params object[] args)
			{
				return;
			}
			#endregion
		}

		/// <summary>
		/// Lets a steerer fetch, on demand, the messages the comparison visitor has gathered during
		/// the current download.
		/// </summary>
		internal class CompatibilityMsgContainer : ICompatibilityMsgContainer
		{
			private readonly MessageComparisonVisitor msgComparisonVisitor;

			#region constructor
			internal CompatibilityMsgContainer(MessageComparisonVisitor msgComparisonVisitor)
			{
				this.msgComparisonVisitor = msgComparisonVisitor;
			}
			#endregion

			#region member methods
			public IList SubmitMessages()
			{
				ArrayList msgList = new ArrayList();
				// The wrapper and the CompatibilityWarningMsg context are disposed in reverse
				// order after the children have been read.
				using ( MessageWrapper msgWrapper = new MessageWrapper( MODULE_MAIN_NR, MODULE_SUB_NR, MODULE_NAME ))
				{
					using ( IContext context = msgWrapper.CreateContext(new Msgs.CompatibilityWarningMsg() ) )
					{
						// The visitor submits while the warning context is still open, and the
						// context message's children are read before it closes. Moving this call
						// outside the inner using changes what is read.
						msgComparisonVisitor.SubmitMessages();
						
						foreach ( IMessage item in context.ContextMessage.Children)
						{
							// Each child is wrapped as a ComMessage so the returned list can cross
							// the COM boundary.
							msgList.Add(new ComMessage(item));
						}
					}
				}
				return msgList;
			}
			#endregion
		}
		#endregion

		/// <summary>
		/// Hold the COM subscribers for the two events. Each is null while nobody is subscribed and
		/// is replaced as a whole by the accessors below.
		/// </summary>
		private DownloadProgressedEventListener downloadProgressedEventListener;
		private ApplicationStateChangedEventListener applicationStateChangedEventListener;

		#region constructor and destructor
		public SteeredDownloadManager(DeviceListProvider.ComAccess.IDeviceLinkInfo deviceLink)
		{
			// The COM device link is cast to the DeviceListProvider interface, so an object that
			// does not implement it throws InvalidCastException here. The backend event handlers
			// are attached only after the backend exists.
			downloadBackend = new Common.SteeredDownloadManager((IDeviceLinkInfo)deviceLink);
			downloadBackend.DownloadProgressed += new EventHandler<Common.DownloadProgressEventArgs>(this.DownloadProgressedEventListener);
			downloadBackend.ApplicationStateChanged += new EventHandler<Common.ApplicationEventArgs>(this.ApplicationStateChangedEventListener);
		}

		public SteeredDownloadManager(DeviceListProvider.ComAccess.IDeviceLinkInfo deviceLink, bool recoverable)
		{
			downloadBackend = new Common.SteeredDownloadManager((IDeviceLinkInfo)deviceLink, recoverable);
			downloadBackend.DownloadProgressed += new EventHandler<Common.DownloadProgressEventArgs>(this.DownloadProgressedEventListener);
			downloadBackend.ApplicationStateChanged += new EventHandler<Common.ApplicationEventArgs>(this.ApplicationStateChangedEventListener);
		}

		~SteeredDownloadManager()
		{
			Dispose(false);
		}
		#endregion


		#region IDownloadManager methods
		/// <summary>
		/// Each download builds its own visitor, container and adapter, so messages from one
		/// download never mix with those of another.
		/// </summary>
		public Common.DownloadResult Download(string applicationFile, Common.DownloadTarget target, bool autoStart, IDownloadSteerer steerer)
		{
			MessageComparisonVisitor msgComparisonVisitor = new MessageComparisonVisitor();
			CompatibilityMsgContainer msgContainer = new CompatibilityMsgContainer( msgComparisonVisitor );
			SteererAdapter steererAdapter = new SteererAdapter(steerer, msgContainer);

			// The loaded application is not returned by this overload, so the out value is
			// discarded.
			Common.IApplication dummy;
			return downloadBackend.Download(applicationFile, target, autoStart, steererAdapter, msgComparisonVisitor, out dummy);
		}

		public Common.DownloadResult Download(string applicationFile, Common.DownloadTarget target, bool autoStart, IDownloadSteerer steerer, out Common.IApplication application)
		{
			// The same visitor goes to the backend and, through the container, to the steerer.
			// What the backend records is therefore what SubmitMessages later reports.
			MessageComparisonVisitor msgComparisonVisitor = new MessageComparisonVisitor();
			CompatibilityMsgContainer msgContainer = new CompatibilityMsgContainer( msgComparisonVisitor );
			SteererAdapter steererAdapter = new SteererAdapter(steerer, msgContainer);

			return downloadBackend.Download(applicationFile, target, autoStart, steererAdapter, msgComparisonVisitor, out application);
		}

		public IEnumerable GetLoadedApplications()
		{
			return downloadBackend.GetLoadedApplications();
		}

		public Common.IApplication GetLoadedApplication(string applicationFile)
		{
			return downloadBackend.GetLoadedApplication(applicationFile);
		}

		public bool StartApplication(Common.IApplication application)
		{
			return downloadBackend.StartApplication(application);
		}

		public bool StopApplication(Common.IApplication application)
		{
			return downloadBackend.StopApplication(application);
		}

		public bool UnloadApplication(Common.IApplication application)
		{
			return downloadBackend.UnloadApplication(application);
		}
		#endregion

		#region IDisposable methods
		public void Dispose()
		{
			Dispose(true);
			// After an explicit Dispose the finalizer has nothing left to do, so it is removed
			// from the finalization queue.
			GC.SuppressFinalize(this);    
		}

		/// <summary>
		/// Only the first call disposes the backend; later calls, including the finalizer after
		/// Dispose, do nothing, and so does the finalizer of an instance whose constructor threw.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if(!disposed && null != downloadBackend)
			{
				downloadBackend.Dispose();
			}
			disposed = true;         
		}
		#endregion

		#region member fields
		/// <summary>
		/// Set only in the constructors; disposed at most once through Dispose(bool).
		/// </summary>
		private Common.SteeredDownloadManager downloadBackend;
		private bool disposed = false;
		#endregion

		#region event implementation
		public event DownloadProgressedEventListener DownloadProgressed 
			{
			add 
			{ 
				// This is a lock-free add. The code builds the combined delegate from a snapshot
				// and stores it only if the field still holds that snapshot; otherwise it retries
				// with the newer value. For example, if thread B adds between A's read and A's
				// exchange, A's CompareExchange returns B's delegate and A combines again onto it.
				DownloadProgressedEventListener current = this.downloadProgressedEventListener;
				DownloadProgressedEventListener expected;
				do 
				{
					expected = current;
					DownloadProgressedEventListener updated = (DownloadProgressedEventListener) Delegate.Combine(expected, value);
					current = Interlocked.CompareExchange(ref this.downloadProgressedEventListener, updated, expected);
				} while ((object) current != (object) expected);
			}
			remove 
			{ 
				DownloadProgressedEventListener current = this.downloadProgressedEventListener;
				DownloadProgressedEventListener expected;
				do 
				{
					expected = current;
					// Delegate.Remove yields null when the last subscriber leaves, which the
					// forwarding handler treats as no subscribers.
					DownloadProgressedEventListener updated = (DownloadProgressedEventListener) Delegate.Remove(expected, value);
					current = Interlocked.CompareExchange(ref this.downloadProgressedEventListener, updated, expected);
				} while ((object) current != (object) expected);
			}
		} 

		private void DownloadProgressedEventListener(object sender, Common.DownloadProgressEventArgs args)
		{
			// If no COM subscriber is attached, the backend event is dropped without building
			// argument objects. The field is read once, so a concurrent remove cannot leave it null.
			DownloadProgressedEventListener listener = this.downloadProgressedEventListener;
			if (null != listener ) 
			{ 
				// The backend status and progress are copied into COM-side event args before
				// calling the subscribers.
				listener(new DownloadProgressEventArgs(args.Status, args.Progress));
			}
		}


		public event ApplicationStateChangedEventListener ApplicationStateChanged 
			{
			add 
			{ 
				ApplicationStateChangedEventListener current = this.applicationStateChangedEventListener;
				ApplicationStateChangedEventListener expected;
				do 
				{
					expected = current;
					// Same compare-and-swap retry as the progress event, applied to the
					// state-change subscribers.
					ApplicationStateChangedEventListener updated =
							(ApplicationStateChangedEventListener) Delegate.Combine(expected, value);
					current = Interlocked.CompareExchange(ref this.applicationStateChangedEventListener, updated, expected);
				} while ((object) current != (object) expected);
			}
			remove 
			{ 
				ApplicationStateChangedEventListener current = this.applicationStateChangedEventListener;
				ApplicationStateChangedEventListener expected;
				do 
				{
					expected = current;
					ApplicationStateChangedEventListener updated =
							(ApplicationStateChangedEventListener) Delegate.Remove(expected, value);
					current = Interlocked.CompareExchange(ref this.applicationStateChangedEventListener, updated, expected);
				} while ((object) current != (object) expected);
			}
		} 

		private void ApplicationStateChangedEventListener(object sender, Common.ApplicationEventArgs args)
		{
			// The field is read once into a local, so a concurrent remove cannot turn it null
			// between the check and the call.
			ApplicationStateChangedEventListener listener = this.applicationStateChangedEventListener;
			if (null != listener ) 
			{ 
				// The backend's application and action are passed into COM-side
				// ApplicationStateEventArgs.
				listener(new ApplicationStateEventArgs(args.Application, args.Action));
			}
		}
		#endregion
	}
}
