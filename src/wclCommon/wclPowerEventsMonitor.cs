/*
 * Turns power-state messages from a wclMessageReceiver into a typed OnPowerStateChanged event. The
 * constructor subscribes MessageReceived to the receiver. Open and Close start and stop listening,
 * returning either the receiver's result or a local error code. Each matching message has its raw
 * state mapped to a wclPowerState and is raised through DoPowerStateChanged.
 */
using System;
using System.ComponentModel;
using System.Security.Permissions;

namespace wclCommon
{
	public class wclPowerEventsMonitor
	{
		#region Internal consts

		private const UInt32 PBT_APMSUSPEND         = 4;
		private const UInt32 PBT_APMRESUMESUSPEND   =  7;
		private const UInt32 PBT_APMRESUMEAUTOMATIC = 18;

		private const Int32 MSG_CATEGORY_POWER = 1;
		private const Int32 MSG_ID_POWER_STATE_CHANGED = 2;

		private const Int32 WCL_E_MESSAGE_RECEIVER_IS_LISTENING = 0x00016000;
		private const Int32 WCL_E_MESSAGE_RECEIVER_NOT_LISTENING = 0x00016001;
		private const Int32 WCL_E_FEATURE_NOT_SUPPORTED = 0x00016002;

		#endregion

		#region Private fields

		private wclMessageReceiver FReceiver;

		#endregion

		#region Protected methods

		protected virtual void MessageReceived(wclMessage Message)
		{
			// Messages with any other category or id are ignored, and the cast below relies on
			// this pair marking a wclPowerStateChangeMessage.
			if ((Message.Category == MSG_CATEGORY_POWER) && 
			    (Message.Id == MSG_ID_POWER_STATE_CHANGED))
			{
				wclPowerState State;

				switch (((wclPowerStateChangeMessage)Message).State)
				{
					case PBT_APMSUSPEND:
						State = wclPowerState.psSuspend;
						break;

					case PBT_APMRESUMESUSPEND:
						State = wclPowerState.psResume;
						break;

					case PBT_APMRESUMEAUTOMATIC:
						State = wclPowerState.psResumeAutomatic;
						break;

					// Unrecognised raw states still raise the event, reported as psUnknown.
					default:
						State = wclPowerState.psUnknown;
						break;
				}

				DoPowerStateChanged(State);
			}
		}

		protected virtual void DoPowerStateChanged(wclPowerState State)
		{
			// Copying to a local means a handler removed after the null check cannot cause a null
			// call.
			wclPowerStateChangedEvent Handler = OnPowerStateChanged;
			if (null != Handler) Handler(this, State);
		}

		#endregion

		#region Public methods

		public wclPowerEventsMonitor()
		{
			FReceiver = new wclMessageReceiver();
			FReceiver.OnMessage += new wclMessageEvent(this.MessageReceived);

			OnPowerStateChanged = null;
		}

		public Int32 Close()
		{
			if (FReceiver.Listening)
				return FReceiver.Close();
			else
				return WCL_E_MESSAGE_RECEIVER_NOT_LISTENING;
		}

		public Int32 Open()
		{
			// A second Open while listening returns an error and leaves the receiver unchanged.
			if (FReceiver.Listening)
				return WCL_E_MESSAGE_RECEIVER_IS_LISTENING;

			// Older systems get WCL_E_FEATURE_NOT_SUPPORTED, and the receiver is never opened.
			if (wclOsVersion.OsVersion >= wclWinVer.verWinXP)
				return FReceiver.Open();
			else
				return WCL_E_FEATURE_NOT_SUPPORTED;
		}

		public Boolean Active
		{
			get { return FReceiver.Listening; }
		}

		#endregion

		#region Public events

		public event wclPowerStateChangedEvent OnPowerStateChanged;

		#endregion
	}
}
