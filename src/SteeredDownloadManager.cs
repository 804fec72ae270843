/*
 * Runs application downloads to one device through a plug-in picked by the device's hardware
 * generation, and asks a caller-supplied steerer to decide each risky step. The constructor either
 * loads the plug-in at once through the shared device list, or builds a private device provider
 * and retries the load whenever that provider reports the device accessible. Download checks its
 * input and state, then PerformDownload drives one plug-in session: start, hardware compatibility,
 * already-loaded check, conflict check, binary transfer. Application queries and start, stop and
 * unload calls go straight to the plug-in. Listeners subscribed before a plug-in exists are queued
 * and attached once one loads. Every public method runs under one lock, which the plug-in also
 * receives.
 */
using System;
using System.Collections.Generic;
using torneTec.Common.AssemblyLoader;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.MessageHandler.MessageWrapper;
using torneTec.HostCoreServer.DeviceListProvider;
using torneTec.HostCoreServer.DownloadManagement.Messages;
using torneTec.HostCoreServer.DownloadManagement.Plugins;

namespace torneTec.HostCoreServer.DownloadManagement
{
    /// <summary>
    /// Default download manager.
    /// 
    /// This download manager uses a topology comparator to determine
    /// hardware and software incompatibilities. It uses a steerer to
    /// ask the client for proceeding with a download.
    /// </summary>
    public class SteeredDownloadManager : IDownloadManager, IApplicationHandling, IDisposable
    {
        /// <summary>
        /// Serializes every public method, the device-accessible callback and Dispose; it is also
        /// passed to the plug-in's constructor so plug-in and manager share it. Monitor locks are
        /// reentrant, so nested calls such as Download to its overload or GetApplications to
        /// GetLoadedApplications do not deadlock.
        /// </summary>
        private readonly object dlmgrLock = new object();

        /// <summary>
        /// Name of the module.
        /// </summary>
        private const string MODULE_NAME = "DownloadManager";

        /// <summary>
        /// Main module number.
        /// </summary>
        private const int MODULE_MAIN_NR = 211;

        /// <summary>
        /// Message sub-module number.
        /// </summary>
        private const int MODULE_SUB_NR = 48;

        /// <summary>
        /// Holds the device that will be addressed.
        /// </summary>
        private readonly IDeviceLinkInfo deviceLink;

        /// <summary>
        /// Device provider instance for this running download manager instance.
        /// </summary>
        private IDeviceProvider deviceProvider;

        /// <summary>
        /// Physical download and monitoring interface.
        /// </summary>
        private IDownloadPlugin downloadPlugin;

        /// <summary>
        /// Application-state listeners added while no plug-in is loaded;
        /// DeviceAccessibleEventListener attaches them to the plug-in after a successful load and
        /// then empties the list.
        /// </summary>
        private List<EventHandler<ApplicationEventArgs>> waitingApplStateListener = new List<EventHandler<ApplicationEventArgs>>();

        /// <summary>
        /// Stays null when the device query returns null or throws; LoadPlugin passes it to
        /// DownloadPluginAttribute to select the matching plug-in.
        /// </summary>
        private string hardwareGeneration;

        private bool canReconnect;

        /// <summary>
        /// True only after LoadPlugin has returned true; Download refuses to run without it, and
        /// the device-accessible callback retries loading only while it is false.
        /// </summary>
        private bool initialized;

        /// <summary>
        /// Set by either Dispose path so that a second call does no cleanup.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Every status and error message of this manager is submitted here under the module
        /// numbers above; CreateContext scopes the messages submitted inside its using block.
        /// </summary>
        private MessageWrapper msgWrapper = new MessageWrapper(MODULE_MAIN_NR, MODULE_SUB_NR, MODULE_NAME);

        /// <summary>
        /// Without the flag the manager uses the shared device handle and tries to load the plug-in
        /// only once.
        /// </summary>
        public SteeredDownloadManager(IDeviceLinkInfo deviceLink)
            : this(deviceLink, false)
        {
        }

        /// <summary>
        /// The recoverable path reports no failure here, because the plug-in can still be loaded
        /// later when the private provider signals the device is accessible. The shared path has no
        /// later retry, so a failed load is reported at once; the object is still built, and
        /// Download then returns Error.
        /// </summary>
        public SteeredDownloadManager(IDeviceLinkInfo deviceLink, bool recoverable)
        {
            this.deviceLink = deviceLink;
            canReconnect = recoverable;
            if (recoverable)
            {
                InitializeWithPrivateDeviceHandle();
                return;
            }

            InitializeWithSharedDeviceHandle();
            if (!initialized)
            {
                msgWrapper.Submit(new InitTargetSystemFailedMsg());
            }
        }

        /// <summary>
        /// Finalizer path: Dispose(false) releases no managed objects and only marks the instance
        /// disposed.
        /// </summary>
        ~SteeredDownloadManager()
        {
            Dispose(false);
        }

        /// <summary>
        /// Any exception from the generation query is swallowed and the plug-in load still runs
        /// with a null generation; LoadPlugin then finds no plug-in for it and, with the generation
        /// empty, submits no MissingPluginMsg.
        /// </summary>
        private void InitializeWithSharedDeviceHandle()
        {
            lock (dlmgrLock)
            {
                try
                {
                    object generation = DeviceListProviderFactory.GetSingleton().QueryHwInfoParameter(deviceLink, HwInfoParameter.Generation);
                    if (null != generation)
                    {
                        hardwareGeneration = generation.ToString();
                    }
                }
                catch (Exception)
                {
                }
                initialized = LoadPlugin();
            }
        }

        /// <summary>
        /// The provider is created by type name with the device link as its only constructor
        /// argument; exceptions here are not caught and leave the constructor. The accessibility
        /// handler is attached before the first query, so a device that is not yet usable still
        /// triggers the load once it becomes accessible.
        /// </summary>
        private void InitializeWithPrivateDeviceHandle()
        {
            lock (dlmgrLock)
            {
                deviceProvider = AssemblyLoad.CreateObject<IDeviceProvider>("torneTec.HostCoreServer.DeviceListProvider.DeviceProvider", new object[]
				{ deviceLink });
                deviceProvider.OnDeviceAccessible += new NewDeviceDetectedEventHandler(DeviceAccessibleEventListener);
                object generation = deviceProvider.QueryParameter(HwInfoParameter.Generation);
                if (null != generation)
                {
                    hardwareGeneration = generation.ToString();
                }
                if (!initialized)
                {
                    initialized = LoadPlugin();
                }
            }
        }

        /// <summary>
        /// Loads the download plug-in.
        /// </summary>
        /// <returns>True, if a download plug-in was loaded, otherwise False.</returns>
        internal bool LoadPlugin()
        {
            // The plug-in constructor receives the provider only when one exists, giving either
            // (link, lock) or (link, provider, lock). On failure the field is left null, which the
            // application methods treat as no connection. On success this manager subscribes to
            // the plug-in's progress event so it can relay it.
            if (null == deviceProvider)
            {
                downloadPlugin = AssemblyLoad.CreateObjectHavingAttribute<IDownloadPlugin>(new DownloadPluginAttribute(hardwareGeneration), new object[]
				{ deviceLink, dlmgrLock });
            }
            else
            {
                downloadPlugin = AssemblyLoad.CreateObjectHavingAttribute<IDownloadPlugin>(new DownloadPluginAttribute(hardwareGeneration), new object[]
				{ deviceLink, this.deviceProvider, dlmgrLock });
            }
            if (null == this.downloadPlugin)
            {
                if (!string.IsNullOrEmpty(hardwareGeneration))
                {
                    msgWrapper.Submit(new MissingPluginMsg(hardwareGeneration));
                }
                return false;
            }
            this.downloadPlugin.DownloadProgressed += new EventHandler<DownloadProgressEventArgs>(this.DownloadProgressEventListener);
            return true;
        }

        /// <summary>
        /// The provider calls this when the device becomes reachable. While not initialized it
        /// re-reads the generation, which may only now be available, and retries the plug-in load.
        /// On success it moves the queued listeners onto the plug-in and clears the queue so none
        /// is attached twice. Once initialized, later calls do nothing.
        /// </summary>
        private void DeviceAccessibleEventListener(object sender, EventArgs args)
        {
            lock (dlmgrLock)
            {
                if (!initialized)
                {
                    object generation = deviceProvider.QueryParameter(HwInfoParameter.Generation);
                    if (null != generation)
                    {
                        hardwareGeneration = generation.ToString();
                    }

                    initialized = LoadPlugin();

                    if (initialized)
                    {
                        foreach (var applistener in waitingApplStateListener)
                        {
                            ((IApplicationHandlingPlugin)downloadPlugin).ApplicationStateChanged += applistener;
                        }
                        waitingApplStateListener.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Same as the overload below, with the downloaded application dropped.
        /// </summary>
        public DownloadResult Download(string applicationFile, DownloadTarget target, bool autoStart, ISteerer steerer, ITopologyComparer comparer)
        {
            lock (dlmgrLock)
            {
                IApplication application;
                return Download(applicationFile, target, autoStart, steerer, comparer, out application);
            }
        }

        /// <summary>
        /// Input is checked before the connection state: an empty file name or a null steerer
        /// throws even on an unconnected manager, while a null comparer goes through to the
        /// plug-in. The out value is set to null first so it is assigned on the not-initialized
        /// return. That return submits ConnectionFailedMsg and yields Error without touching the
        /// plug-in.
        /// </summary>
        public DownloadResult Download(string applicationFile, DownloadTarget target, bool autoStart, ISteerer steerer, ITopologyComparer comparer, out IApplication application)
        {
            lock (dlmgrLock)
            {
                if (string.IsNullOrEmpty(applicationFile))
                {
                    throw new ArgumentException("Parameter 'applicationFile' must not be null or empty.");
                }
                if (null == steerer)
                {
                    throw new ArgumentNullException("steerer");
                }
                application = null;
                if (!initialized)
                {
                    this.msgWrapper.Submit(new ConnectionFailedMsg());
                    return DownloadResult.Error;
                }
                using (msgWrapper.CreateContext(new DownloadStartedMsg2(applicationFile, this.downloadPlugin.GetDeviceName())))
                {
                    return PerformDownload(applicationFile, target, autoStart, steerer, comparer, out application);
                }
            }
        }

        /// <summary>
        /// Raised by DownloadProgressEventListener for each progress event of the loaded plug-in.
        /// </summary>
        public event EventHandler<DownloadProgressEventArgs> DownloadProgressed;

        #region Application manipulating functions

        /// <summary>
        /// Both accessors cast the plug-in to IApplicationHandlingPlugin, so a loaded plug-in must
        /// implement that interface or the cast throws InvalidCastException.
        /// </summary>
        public event EventHandler<ApplicationEventArgs> ApplicationStateChanged
        {
            add
            {
                lock (dlmgrLock)
                {
                    if (downloadPlugin != null)
                    {
                        ((IApplicationHandlingPlugin)downloadPlugin).ApplicationStateChanged += value;
                    }
                    else
                    {
                        // Kept until a plug-in loads through the device-accessible callback.
                        waitingApplStateListener.Add(value);
                    }
                }
            }
            remove
            {
                lock (dlmgrLock)
                {
                    if (downloadPlugin != null)
                    {
                        ((IApplicationHandlingPlugin)downloadPlugin).ApplicationStateChanged -= value;
                    }
                    else
                    {
                        // List.Remove drops only the first equal delegate, so a handler queued
                        // twice must be removed twice.
                        waitingApplStateListener.Remove(value);
                    }
                }
            }
        }

        public ICollection<IApplication> GetApplications()
        {
            lock (dlmgrLock)
            {
                return GetLoadedApplications();
            }
        }

        /// <summary>
        /// Returns null, not an empty collection, when no plug-in is loaded, so callers must check
        /// for null.
        /// </summary>
        public ICollection<IApplication> GetLoadedApplications()
        {
            lock (dlmgrLock)
            {
                if (null == this.downloadPlugin)
                {
                    msgWrapper.Submit(new ConnectionFailedMsg());
                    return null;
                }

                return ((IApplicationHandlingPlugin)this.downloadPlugin).GetLoadedApplications();
            }
        }

        public IApplication GetLoadedApplication(string application)
        {
            lock (dlmgrLock)
            {
                if (null == this.downloadPlugin)
                {
                    msgWrapper.Submit(new ConnectionFailedMsg());
                    return null;
                }

                return ((IApplicationHandlingPlugin)this.downloadPlugin).GetLoadedApplication(application);
            }
        }

        /// <summary>
        /// Start, stop and unload all follow this pattern: false plus ConnectionFailedMsg without a
        /// plug-in, otherwise the plug-in's own result.
        /// </summary>
        public bool StartApplication(IApplication application)
        {
            lock (dlmgrLock)
            {
                if (null == this.downloadPlugin)
                {
                    msgWrapper.Submit(new ConnectionFailedMsg());
                    return false;
                }
                return ((IApplicationHandlingPlugin)downloadPlugin).StartApplication(application);
            }
        }

        public bool StopApplication(IApplication application)
        {
            lock (dlmgrLock)
            {
                if (null == this.downloadPlugin)
                {
                    msgWrapper.Submit(new ConnectionFailedMsg());
                    return false;
                }
                return ((IApplicationHandlingPlugin)downloadPlugin).StopApplication(application);
            }
        }

        public bool UnloadApplication(IApplication application)
        {
            lock (dlmgrLock)
            {
                if (null == this.downloadPlugin)
                {
                    msgWrapper.Submit(new ConnectionFailedMsg());
                    return false;
                }
                return ((IApplicationHandlingPlugin)downloadPlugin).UnloadApplication(application);
            }
        }

        #endregion

        #region IDisposable Member

        /// <summary>
        /// Standard dispose pattern: managed cleanup, then no finalizer run for this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Event handlers are removed with new delegate instances; this works because delegate
        /// equality compares target and method. Subscriptions are dropped before each object is
        /// disposed, and the message wrapper is disposed last because nothing after it submits
        /// messages.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            lock (dlmgrLock)
            {
                if (!this.disposed)
                {
                    if (disposing)
                    {
                        if (null != downloadPlugin)
                        {
                            downloadPlugin.DownloadProgressed -= new EventHandler<DownloadProgressEventArgs>(this.DownloadProgressEventListener);
                            downloadPlugin.Dispose();
                        }
                        if (null != deviceProvider)
                        {
                            deviceProvider.OnDeviceAccessible -= new NewDeviceDetectedEventHandler(DeviceAccessibleEventListener);
                            deviceProvider.Dispose();
                        }

                        this.msgWrapper.Dispose();
                    }
                }
                this.disposed = true;
            }
        }

        #endregion

        #region IDownloadManager Member

        /// <summary>
        /// Performs the download process including extensive steering.
        /// </summary>
        /// <param name="applicationFile">Application file to download.</param>
        /// <param name="target">Target environment. Either the offline simulator or hard real-time hardware.</param>
        /// <param name="autoStart">Indicates whether the application shall be automatically started after successful download.</param>
        /// <param name="steerer">Steerer to ask client about decisions.</param>
        /// <param name="comparer">Compares hardware topologies.</param>
        /// <param name="application">Out param returning downloaded application.</param>
        private DownloadResult PerformDownload(string applicationFile, DownloadTarget target, bool autoStart, ISteerer steerer, ITopologyComparer comparer, out IApplication application)
        {
            application = null;
            // Each early exit below ends the session before returning. The success path returns
            // without ending it here.
            PluginActionResult result = downloadPlugin.StartDownloadSession(applicationFile);
            if (PluginActionResult.Success != result)
            {
                // Only these two start failures get a specific message; any other non-success
                // result submits just DownloadFailedMsg.
                if (PluginActionResult.RequestFailed == result)
                {
                    msgWrapper.Submit(new InitTargetSystemFailedMsg());
                }
                else if (PluginActionResult.WrongApplicationLink == result)
                {
                    msgWrapper.Submit(new InitBuildResultFailedMsg());
                }
                msgWrapper.Submit(new DownloadFailedMsg());

                downloadPlugin.EndDownloadSession();
                return DownloadResult.Error;
            }

            HardwareCompatibilityStates? compatibilityState;
            using (msgWrapper.CreateContext(new CheckingCompatibilityMsg()))
            {
                result = downloadPlugin.CheckHardwareCompatibility(comparer, out compatibilityState);
                // A success result with no compatibility state is still treated as a failed check.
                if (PluginActionResult.Success != result || !compatibilityState.HasValue)
                {
                    msgWrapper.Submit(new CompatibilityCheckErrorMsg());
                    msgWrapper.Submit(new DownloadFailedMsg());

                    downloadPlugin.EndDownloadSession();
                    return DownloadResult.Error;
                }
            }
            DownloadProceeding proceeding;
            // Identical hardware proceeds without asking. The exact
            // RedundancyLossPossibleCompatibility value is tested before the flag tests and ends
            // the download with Error, not Aborted. Otherwise, if either hardware-changed flag is
            // set, the steerer decides. Any other state aborts with Aborted.
            if (HardwareCompatibilityStates.Identical == compatibilityState)
            {
                proceeding = DownloadProceeding.Ok;
            }
            else if (HardwareCompatibilityStates.RedundancyLossPossibleCompatibility == compatibilityState)
            {
                proceeding = DownloadProceeding.Abort;

                msgWrapper.Submit(new IncompatibilityErrorMsg());
                downloadPlugin.EndDownloadSession();
                return DownloadResult.Error;
            }
            else if ((0 != ((int)compatibilityState & (int)HardwareCompatibilityStates.HardwareChangedCompatibility)) ||
                    (0 != ((int)compatibilityState & (int)HardwareCompatibilityStates.HardwareChangedNotShrinked)))
            {
                // Starts with no flags set; each hardware-changed bit found in the state is copied
                // to the matching class, so a state with both bits set asks the steerer once with
                // both classes.
                IncompatibilityClasses incompatibilityClasses = new IncompatibilityClasses();
                if (0 != (HardwareCompatibilityStates.HardwareChangedCompatibility & compatibilityState))
                {
                    incompatibilityClasses |= IncompatibilityClasses.HardwareChangedCompatibility;
                }
                if (0 != (HardwareCompatibilityStates.HardwareChangedNotShrinked & compatibilityState))
                {
                    incompatibilityClasses |= IncompatibilityClasses.HardwareChangedNotShrinked;
                }

                // Ask client whether it should proceed with a compatible download session.
                proceeding = (DownloadProceeding)steerer.Query("HardwareCompatibilityWarning", new object[] { incompatibilityClasses, downloadPlugin.GetApplicationName(applicationFile) });
            }
            else
            {
                proceeding = DownloadProceeding.Abort;
            }

            if (DownloadProceeding.Abort == proceeding)
            {
                msgWrapper.Submit(new DownloadAbortedMsg());

                downloadPlugin.EndDownloadSession();
                return DownloadResult.Aborted;
            }

            // Any exception from the lookup or from the steerer, including a non-bool answer
            // failing the cast, ends the session with Error rather than Aborted.
            try
            {
                IApplication downloaded = ((IApplicationHandlingPlugin)downloadPlugin).GetLoadedApplication(applicationFile);
                if (null != downloaded)
                {
                    // Application is already downloaded - Ask user.
                    if (!((bool)steerer.Query("ApplicationAlreadyLoaded", new object[] { downloaded })))
                    {
                        msgWrapper.Submit(new DownloadAbortedMsg());

                        downloadPlugin.EndDownloadSession();
                        return DownloadResult.Aborted;
                    }
                }
            }
            catch (Exception)
            {
                msgWrapper.Submit(new DownloadFailedMsg());

                downloadPlugin.EndDownloadSession();
                return DownloadResult.Error;
            }

            IEnumerable<IApplication> applicationConflicts;
            using (msgWrapper.CreateContext(new CheckingHardwareStatusMsg()))
            {
                result = downloadPlugin.CheckApplicationConflicts(out applicationConflicts);
                if (PluginActionResult.Success != result)
                {
                    msgWrapper.Submit(new HardwareStatusCheckErrorMsg());
                    msgWrapper.Submit(new DownloadFailedMsg());

                    downloadPlugin.EndDownloadSession();
                    return DownloadResult.Error;
                }
            }

            // The sequence is only probed for a first element; an empty result skips the question.
            if (applicationConflicts.GetEnumerator().MoveNext())
            {
                // Check whether user wants to load anyway.
                if (!((bool)steerer.Query("ApplicationConflictWarning", new object[] { applicationConflicts })))
                {
                    msgWrapper.Submit(new DownloadAbortedMsg());
                    downloadPlugin.EndDownloadSession();
                    return DownloadResult.Aborted;
                }
            }

            using (msgWrapper.CreateContext(new DownloadingBinaryMsg()))
            {
                // The out application comes straight from the plug-in; the proceeding value is Ok
                // or whatever the steerer returned above.
                result = downloadPlugin.Download(target, autoStart, proceeding, out application);

                if (PluginActionResult.Success != result)
                {
                    msgWrapper.Submit(new DownloadFailedMsg());

                    downloadPlugin.EndDownloadSession();
                    return DownloadResult.Error;
                }
            }

            msgWrapper.Submit(new DownloadSucceededMsg());
            return DownloadResult.Success;
        }

        #endregion

        /// <summary>
        /// Converts between the plug-in EventHandler and our standardized download manager handler.
        /// </summary>
        /// <param name="sender">The plug-in as the sender of this event.</param>
        /// <param name="e">Contains progress information.</param>
        private void DownloadProgressEventListener(object sender, DownloadProgressEventArgs e)
        {
            // Each subscriber is invoked on its own through reflection, so one that throws does
            // not stop the rest. MethodInfo.Invoke wraps a handler's exception in
            // TargetInvocationException, and the catch swallows it. The sender passed on is the
            // plug-in, not this manager.
            if (this.DownloadProgressed != null)
            {
                foreach (Delegate handler in this.DownloadProgressed.GetInvocationList())
                {
                    try
                    {
                        handler.Method.Invoke(handler.Target, new object[] { sender, e });
                    }
                    catch (Exception)
                    {
                        // Catching System.Exception only as this is an event. It must not throw exceptions.
                    }
                }
            }
        }
    }
}
