namespace torneTec.HostCoreServer.DownloadManagement.Messages
{
using System;
using torneTec.Common.MessageHandler;
using torneTec.Common.MessageHandler.MessageWrapper;

	// Classes ---------------------------

	#region ConnectionFailedMsg
	/// <summary>
	/// <p><B>Message description</B></p>
	/// Exception occurred while establishing connection to TargetServer-Instance.<p>
	/// <b>Note:</b>
	/// As it is not guaranteed that the error message exists in a specific language, 
	/// the parameter values are not always set, if they are far away from the core scenario.</p>
	/// <p>
	/// <b>Dialog format:</b> ForceDialogformat = DialogFormat.EXTENDED_DIALOG with DialogHint = DialogHint.OK_BUTTON
	/// </p>
	/// <p><B>Parameters</B></p>
	/// <table><tr><td>
	/// <br>ErrorMessage:</b> {0:error message}</td>
	/// </tr></table>
	/// </summary>
	public class ConnectionFailedMsg : BaseMessage
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public ConnectionFailedMsg() : base(Severity.ERROR)
		{
			// Each message class repeats the module identity 211/48 "DownloadManager". MessageCode
			// tells the messages apart: 1–6, 8, 10–18, with 7 and 9 not used here.
			this.ModuleName = "DownloadManager";
			this.MainModuleNumber = 211;
			this.SubModuleNumber = 48;
			this.MessageCode = 1;
			this.DialogFormat = torneTec.Common.MessageHandler.DialogFormat.EXTENDED_DIALOG;
		}
	}
	#endregion
							
	#region MissingPluginMsg
	/// <summary>
	/// <p><B>Message description</B></p>
	/// Plugin for downloading application to a device is missing.<p>
	/// <b>Note:</b>
	/// As it is not guaranteed that the error message exists in a specific language, 
	/// the parameter values are not always set, if they are far away from the core scenario.</p>
	/// <p>
	/// <b>Dialog format:</b> ForceDialogformat = DialogFormat.EXTENDED_DIALOG with DialogHint = DialogHint.OK_BUTTON
	/// </p>
	/// <p><B>Parameters</B></p>
	/// <table><tr><td>
	/// <br>DeviceType:</b> {0:deviceType}</td>
	/// </tr></table>
	/// </summary>
	public class MissingPluginMsg : BaseMessage
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public MissingPluginMsg(string deviceType) : base(Severity.ERROR)
		{
			this.ModuleName = "DownloadManager";
			this.MainModuleNumber = 211;
			this.SubModuleNumber = 48;
			this.MessageCode = 2;
			this.DialogFormat = torneTec.Common.MessageHandler.DialogFormat.EXTENDED_DIALOG;
			// The parameter order must match the placeholders in the localized text; here {0} is
			// the device type.
			this.AddParameter(deviceType);
		}
	}
	#endregion
							
	#region CheckingCompatibilityMsg
	/// <summary>
	/// <p><B>Message description</B></p>
	/// Checking hardware compatibility between application and target system<p>
	/// <b>Note:</b>
	/// As it is not guaranteed that the text exists in a specific language, 
	/// the parameter values are not always set, if they are far away from the core scenario.</p>
	/// <p>
	/// <b>Dialog format:</b> ForceDialogformat = DialogFormat.EXTENDED_DIALOG with DialogHint = DialogHint.NO_BUTTON
	/// </p>
	/// </summary>
	public class CheckingCompatibilityMsg : BaseMessage
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public CheckingCompatibilityMsg() : base(Severity.TRACE)
		{
			this.ModuleName = "DownloadManager";
			this.MainModuleNumber = 211;
			this.SubModuleNumber = 48;
			this.MessageCode = 3;
			this.DialogFormat = torneTec.Common.MessageHandler.DialogFormat.EXTENDED_DIALOG;
		}
	}
	#endregion
							
	#region CheckingHardwareStatusMsg
	/// <summary>
	/// <p><B>Message description</B></p>
	/// Checking hardware status<p>
	/// <b>Note:</b>
	/// As it is not guaranteed that the text exists in a specific language, 
	/// the parameter values are not always set, if they are far away from the core scenario.</p>
	/// <p>
	/// <b>Dialog format:</b> ForceDialogformat = DialogFormat.EXTENDED_DIALOG with DialogHint = DialogHint.NO_BUTTON
	/// </p>
	/// </summary>
	public class CheckingHardwareStatusMsg : BaseMessage
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public CheckingHardwareStatusMsg() : base(Severity.TRACE)
		{
			this.ModuleName = "DownloadManager";
			this.MainModuleNumber = 211;
			this.SubModuleNumber = 48;
			this.MessageCode = 4;
			this.DialogFormat = torneTec.Common.MessageHandler.DialogFormat.EXTENDED_DIALOG;
		}
	}
	#endregion
							
	#region CompatibilityCheckErrorMsg
	/// <summary>
	/// <p><B>Message description</B></p>
	/// Error occurred while determining device compatibility.<p>
	/// <b>Note:</b>
	/// As it is not guaranteed that the error message exists in a specific language, 
	/// the parameter values are not always set, if they are far away from the core scenario.</p>
	/// <p>
	/// <b>Dialog format:</b> ForceDialogformat = DialogFormat.EXTENDED_DIALOG with DialogHint = DialogHint.OK_BUTTON
	/// </p>
	/// <p><B>Parameters</B></p>
	/// <table><tr><td>
	/// <br>ErrorMessage:</b> {0:error message}</td>
	/// </tr></table>
	/// </summary>
	public class CompatibilityCheckErrorMsg : BaseMessage
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public CompatibilityCheckErrorMsg() : base(Severity.ERROR)
		{
			this.ModuleName = "DownloadManager";
			this.MainModuleNumber = 211;
			this.SubModuleNumber = 48;
			this.MessageCode = 5;
			this.DialogFormat = torneTec.Common.MessageHandler.DialogFormat.EXTENDED_DIALOG;
		}
	}
	#endregion
							
	#region HardwareStatusCheckErrorMsg
	/// <summary>
	/// <p><B>Message description</B></p>
	/// Error occurred while determining device status.<p>
	/// <b>Note:</b>
	/// As it is not guaranteed that the error message exists in a specific language, 
	/// the parameter values are not always set, if they are far away from the core scenario.</p>
	/// <p>
	/// <b>Dialog format:</b> ForceDialogformat = DialogFormat.STANDARD_DIALOG with DialogHint = DialogHint.ABORT_RETRY_BUTTON
	/// </p>
	/// <p><B>Parameters</B></p>
	/// <table><tr><td>
	/// <br>ErrorMessage:</b> {0:error message}</td>
	/// </tr></table>
	/// </summary>
	public class HardwareStatusCheckErrorMsg : BaseMessage
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public HardwareStatusCheckErrorMsg() : base(Severity.ERROR)
		{
			this.ModuleName = "DownloadManager";
			this.MainModuleNumber = 211;
			this.SubModuleNumber = 48;
			this.MessageCode = 6;
			// This is the only message in the component that uses STANDARD_DIALOG, paired with the
			// abort/retry hint.
			this.DialogFormat = torneTec.Common.MessageHandler.DialogFormat.STANDARD_DIALOG;
		}
	}
	#endregion
							
	#region InitTargetSystemFailedMsg
	/// <summary>
	/// <p><B>Message description</B></p>
	/// Unable to get the target system from download backend.<p>
	/// <b>Note:</b>
	/// As it is not guaranteed that the text exists in a specific language, 
	/// the parameter values are not always set, if they are far away from the core scenario.</p>
	/// <p>
	/// <b>Dialog format:</b> ForceDialogformat = DialogFormat.EXTENDED_DIALOG with DialogHint = DialogHint.OK_BUTTON
	/// </p>
	/// </summary>
	public class InitTargetSystemFailedMsg : BaseMessage
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public InitTargetSystemFailedMsg() : base(Severity.ERROR)
		{
			this.ModuleName = "DownloadManager";
			this.MainModuleNumber = 211;
			this.SubModuleNumber = 48;
			this.MessageCode = 8;
			this.DialogFormat = torneTec.Common.MessageHandler.DialogFormat.EXTENDED_DIALOG;
		}
	}
	#endregion
							
	#region DownloadStartedMsg
	/// <summary>
	/// <p><B>Message description</B></p>
	/// Application download started.<p>
	/// <b>Note:</b>
	/// As it is not guaranteed that the text exists in a specific language, 
	/// the parameter values are not always set, if they are far away from the core scenario.</p>
	/// <p>
	/// <b>Dialog format:</b> ForceDialogformat = DialogFormat.EXTENDED_DIALOG with DialogHint = DialogHint.NO_BUTTON
	/// </p>
	/// <p><B>Parameters</B></p>
	/// <table><tr><td>
	/// <br>AppName:</b> {0:application name}</td>
	/// </tr><tr><td>
	/// <br>SystemTypeName:</b> {1:SystemTypeName, such as Simulator}</td>
	/// </tr><tr><td>
	/// <br>SystemName:</b> {2:locator name}</td>
	/// </tr></table>
	/// </summary>
	public class DownloadStartedMsg : BaseMessage
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public DownloadStartedMsg(string applName, string systemTypeName, string systemName) : base(Severity.TRACE)
		{
			this.ModuleName = "DownloadManager";
			this.MainModuleNumber = 211;
			this.SubModuleNumber = 48;
			this.MessageCode = 10;
			this.DialogFormat = torneTec.Common.MessageHandler.DialogFormat.EXTENDED_DIALOG;
			// The three parameters fill {0} application, {1} system type and {2} system name, in
			// that order.
			this.AddParameter(applName);
			this.AddParameter(systemTypeName);
			this.AddParameter(systemName);
		}
	}
	#endregion
							
	#region DownloadSucceededMsg
	/// <summary>
	/// <p><B>Message description</B></p>
	/// Download finnished successfully.<p>
	/// <b>Note:</b>
	/// As it is not guaranteed that the text exists in a specific language, 
	/// the parameter values are not always set, if they are far away from the core scenario.</p>
	/// <p>
	/// <b>Dialog format:</b> ForceDialogformat = DialogFormat.EXTENDED_DIALOG with DialogHint = DialogHint.NO_BUTTON
	/// </p>
	/// </summary>
	public class DownloadSucceededMsg : BaseMessage
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public DownloadSucceededMsg() : base(Severity.TRACE)
		{
			this.ModuleName = "DownloadManager";
			this.MainModuleNumber = 211;
			this.SubModuleNumber = 48;
			this.MessageCode = 11;
			this.DialogFormat = torneTec.Common.MessageHandler.DialogFormat.EXTENDED_DIALOG;
		}
	}
	#endregion
							
	#region DownloadAbortedMsg
	/// <summary>
	/// <p><B>Message description</B></p>
	/// Download aborted. No application loaded.<p>
	/// <b>Note:</b>
	/// As it is not guaranteed that the text exists in a specific language, 
	/// the parameter values are not always set, if they are far away from the core scenario.</p>
	/// <p>
	/// <b>Dialog format:</b> ForceDialogformat = DialogFormat.EXTENDED_DIALOG with DialogHint = DialogHint.NO_BUTTON
	/// </p>
	/// </summary>
	public class DownloadAbortedMsg : BaseMessage
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public DownloadAbortedMsg() : base(Severity.TRACE)
		{
			this.ModuleName = "DownloadManager";
			this.MainModuleNumber = 211;
			this.SubModuleNumber = 48;
			this.MessageCode = 12;
			this.DialogFormat = torneTec.Common.MessageHandler.DialogFormat.EXTENDED_DIALOG;
		}
	}
	#endregion
							
	#region DownloadFailedMsg
	/// <summary>
	/// <p><B>Message description</B></p>
	/// Download aborted due to fatal error or canceled by user. No application loaded.<p>
	/// <b>Note:</b>
	/// As it is not guaranteed that the error message exists in a specific language, 
	/// the parameter values are not always set, if they are far away from the core scenario.</p>
	/// <p>
	/// <b>Dialog format:</b> ForceDialogformat = DialogFormat.EXTENDED_DIALOG with DialogHint = DialogHint.NO_BUTTON
	/// </p>
	/// </summary>
	public class DownloadFailedMsg : BaseMessage
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public DownloadFailedMsg() : base(Severity.ERROR)
		{
			this.ModuleName = "DownloadManager";
			this.MainModuleNumber = 211;
			this.SubModuleNumber = 48;
			this.MessageCode = 13;
			this.DialogFormat = torneTec.Common.MessageHandler.DialogFormat.EXTENDED_DIALOG;
		}
	}
	#endregion
							
	#region IncompatibilityErrorMsg
	/// <summary>
	/// <p><B>Message description</B></p>
	/// Download may abort due to incompatibility error.<p>
	/// <b>Note:</b>
	/// As it is not guaranteed that the error message exists in a specific language, 
	/// the parameter values are not always set, if they are far away from the core scenario.</p>
	/// <p>
	/// <b>Dialog format:</b> ForceDialogformat = DialogFormat.EXTENDED_DIALOG with DialogHint = DialogHint.NO_BUTTON
	/// </p>
	/// </summary>
	public class IncompatibilityErrorMsg : BaseMessage
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public IncompatibilityErrorMsg() : base(Severity.ERROR)
		{
			this.ModuleName = "DownloadManager";
			this.MainModuleNumber = 211;
			this.SubModuleNumber = 48;
			this.MessageCode = 14;
			this.DialogFormat = torneTec.Common.MessageHandler.DialogFormat.EXTENDED_DIALOG;
		}
	}
	#endregion
							
	#region DownloadingBinaryMsg
	/// <summary>
	/// <p><B>Message description</B></p>
	/// Downloading binary<p>
	/// <b>Note:</b>
	/// As it is not guaranteed that the text exists in a specific language, 
	/// the parameter values are not always set, if they are far away from the core scenario.</p>
	/// <p>
	/// <b>Dialog format:</b> ForceDialogformat = DialogFormat.EXTENDED_DIALOG with DialogHint = DialogHint.NO_BUTTON
	/// </p>
	/// </summary>
	public class DownloadingBinaryMsg : BaseMessage
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public DownloadingBinaryMsg() : base(Severity.TRACE)
		{
			this.ModuleName = "DownloadManager";
			this.MainModuleNumber = 211;
			this.SubModuleNumber = 48;
			this.MessageCode = 15;
			this.DialogFormat = torneTec.Common.MessageHandler.DialogFormat.EXTENDED_DIALOG;
		}
	}
	#endregion
							
	#region CompatibilityWarningMsg
	/// <summary>
	/// <p><B>Message description</B></p>
	/// Possible connection problems due to incompatibilities<p>
	/// <b>Note:</b>
	/// As it is not guaranteed that the text exists in a specific language, 
	/// the parameter values are not always set, if they are far away from the core scenario.</p>
	/// <p>
	/// <b>Dialog format:</b> ForceDialogformat = DialogFormat.EXTENDED_DIALOG with DialogHint = DialogHint.NO_BUTTON
	/// </p>
	/// </summary>
	public class CompatibilityWarningMsg : BaseMessage
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public CompatibilityWarningMsg() : base(Severity.WARNING)
		{
			this.ModuleName = "DownloadManager";
			this.MainModuleNumber = 211;
			this.SubModuleNumber = 48;
			// Code 16 is the parent context that SubmitMessages opens to collect the compatibility
			// warning tree.
			this.MessageCode = 16;
			this.DialogFormat = torneTec.Common.MessageHandler.DialogFormat.EXTENDED_DIALOG;
		}
	}
	#endregion
							
	#region InitBuildResultFailedMsg
	/// <summary>
	/// <p><B>Message description</B></p>
	/// Unable to get the result of build application from download backend.<p>
	/// <b>Note:</b>
	/// As it is not guaranteed that the text exists in a specific language, 
	/// the parameter values are not always set, if they are far away from the core scenario.</p>
	/// <p>
	/// <b>Dialog format:</b> ForceDialogformat = DialogFormat.EXTENDED_DIALOG with DialogHint = DialogHint.OK_BUTTON
	/// </p>
	/// </summary>
	public class InitBuildResultFailedMsg : BaseMessage
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public InitBuildResultFailedMsg() : base(Severity.ERROR)
		{
			this.ModuleName = "DownloadManager";
			this.MainModuleNumber = 211;
			this.SubModuleNumber = 48;
			this.MessageCode = 17;
			this.DialogFormat = torneTec.Common.MessageHandler.DialogFormat.EXTENDED_DIALOG;
		}
	}
	#endregion
							
	#region DownloadStartedMsg2
	/// <summary>
	/// <p><B>Message description</B></p>
	/// Application download started.<p>
	/// <b>Note:</b>
	/// As it is not guaranteed that the text exists in a specific language, 
	/// the parameter values are not always set, if they are far away from the core scenario.</p>
	/// <p>
	/// <b>Dialog format:</b> ForceDialogformat = DialogFormat.EXTENDED_DIALOG with DialogHint = DialogHint.NO_BUTTON
	/// </p>
	/// <p><B>Throws</B></p>
	/// torneTec.HostCoreServer.DownloadManagement.Messages.DownloadStartedMsg
	/// <p><B>Parameters</B></p>
	/// <table><tr><td>
	/// <br>AppName:</b> {0:application name}</td>
	/// </tr><tr><td>
	/// <br>SystemName:</b> {1:locator name}</td>
	/// </tr></table>
	/// </summary>
	public class DownloadStartedMsg2 : BaseMessage
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public DownloadStartedMsg2(string applName, string systemName) : base(Severity.TRACE)
		{
			this.ModuleName = "DownloadManager";
			this.MainModuleNumber = 211;
			this.SubModuleNumber = 48;
			this.MessageCode = 18;
			this.DialogFormat = torneTec.Common.MessageHandler.DialogFormat.EXTENDED_DIALOG;
			// This variant has no system type, so the system name moves to {1}.
			this.AddParameter(applName);
			this.AddParameter(systemName);
		}
	}
	#endregion
}
