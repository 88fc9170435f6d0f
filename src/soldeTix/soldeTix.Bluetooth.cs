/*
 * Wraps Bluetooth LE scanning and advertising in two components, a beacon watcher and an
 * advertiser, each built on a connection object that a soldeTixRadio creates. Start asks the radio
 * for a connection of the matching type, subscribes private handlers to its events, starts it,
 * then registers it with the radio. Each private handler relays a connection event to a protected
 * virtual Do method, which raises the component's public event with the component itself as
 * sender. Public members and handlers run their work between Enter and Leave. Results are Int32
 * codes where 0 means success.
 */
using System;
using System.Collections.Generic;
using System.Runtime;
using System.IO.Ports;
using System.Diagnostics.CodeAnalysis;
using TVarRec = System.Object;
using wclCommon;
using wclCommunication;


namespace soldeTix
{
	/// <summary>
	/// Scans for LE advertisements through a soldeTixLeBeaconWatcherConnection and re-raises each
	/// decoded frame type, plus start and stop notices, as its own events.
	/// </summary>
	public class soldeTixLeBeaconWatcher : soldeTixComponent
	{
		/// <summary>
		/// Codes returned by Start and Stop: a null radio, a second Start while running, and Stop
		/// with no connection.
		/// </summary>
		private const Int32 WCL_E_INVALID_ARGUMENT = 0x00010000;
		private const Int32 WCL_E_BEACON_WATCHER_ACTIVE = 0x00051031;
		private const Int32 WCL_E_BEACON_WATCHER_NOT_ACTIVE = 0x00051032;

		/// <summary>
		/// Set true only after a successful Start and cleared in WatcherStopped, so Start refuses a
		/// second run until the connection reports that it has stopped.
		/// </summary>
		private bool FActive;
		/// <summary>
		/// Holds the live connection from a successful Start until the stop handler releases it;
		/// the read-only properties fall back to defaults while it is null.
		/// </summary>
		private soldeTixLeBeaconWatcherConnection FWatcher;

		/// <summary>
		/// Each Watcher handler follows the same pattern: it ignores the connection's Sender and
		/// hands the frame fields unchanged to the matching Do method.
		/// </summary>
		private void WatcherAdvertisementFrameInformation(System.Object Sender, Int64 Address, Int64 Timestamp, 
			SByte Rssi, String Name, 
			soldeTixLeAdvertisementType PacketType, soldeTixLeAdvertisementFlag Flags)
		{
			// Leave is in a finally block, so it still runs if a subscriber of the public event
			// throws.
			this.Enter();
			try
			{
				this.DoAdvertisementFrameInformation(Address, Timestamp, Rssi, Name, PacketType, Flags);
			}
			finally
			{
				this.Leave();
			}
		}

		private void WatcherAdvertisementExtFrameInformation(System.Object Sender, Int64 Address, Int64 Timestamp, 
			SByte Rssi, soldeTixAddressType AddressType, 
			SByte TxPower, soldeTixLeExtendedFrameFlag Flags)
		{
			this.Enter();
			try
			{
				this.DoAdvertisementExtFrameInformation(Address, Timestamp, Rssi, 
					AddressType, TxPower, Flags);
			}
			finally
			{
				this.Leave();
			}
		}

		/// <summary>
		/// Raw frames carry the advertisement data type byte and its payload undecoded, for frame
		/// types without a dedicated event.
		/// </summary>
		private void WatcherAdvertisementRawFrame(System.Object Sender, Int64 Address, Int64 Timestamp, 
			SByte Rssi, Byte DataType, Byte[] Data)
		{
			this.Enter();
			try
			{
				this.DoAdvertisementRawFrame(Address, Timestamp, Rssi, DataType, Data);
			}
			finally
			{
				this.Leave();
			}
		}

		private void WatcherAdvertisementReceived(System.Object Sender, Int64 Address, Int64 Timestamp, 
			SByte Rssi, Byte[] Data)
		{
			this.Enter();
			try
			{
				this.DoAdvertisementReceived(Address, Timestamp, Rssi, Data);
			}
			finally
			{
				this.Leave();
			}
		}

		private void WatcherAdvertisementService16DataFrame(System.Object Sender, Int64 Address, Int64 Timestamp, 
			SByte Rssi, UInt16 Uuid, Byte[] Data)
		{
			this.Enter();
			try
			{
				this.DoAdvertisementService16DataFrame(Address, Timestamp, Rssi, Uuid, Data);
			}
			finally
			{
				this.Leave();
			}
		}

		private void WatcherAdvertisementService32DataFrame(System.Object Sender, Int64 Address, Int64 Timestamp, 
			SByte Rssi, UInt32 Uuid, Byte[] Data)
		{
			this.Enter();
			try
			{
				this.DoAdvertisementService32DataFrame(Address, Timestamp, Rssi, Uuid, Data);
			}
			finally
			{
				this.Leave();
			}
		}

		private void WatcherAdvertisementService128DataFrame(System.Object Sender, Int64 Address, Int64 Timestamp, 
			SByte Rssi, Guid Uuid, Byte[] Data)
		{
			this.Enter();
			try
			{
				this.DoAdvertisementService128DataFrame(Address, Timestamp, Rssi, Uuid, Data);
			}
			finally
			{
				this.Leave();
			}
		}

		/// <summary>
		/// The three Sol handlers differ only in UUID width (16 bit, 32 bit, Guid) and carry no
		/// data payload.
		/// </summary>
		private void WatcherAdvertisementServiceSol16Frame(System.Object Sender, Int64 Address, Int64 Timestamp, 
			SByte Rssi, UInt16 Uuid)
		{
			this.Enter();
			try
			{
				this.DoAdvertisementServiceSol16Frame(Address, Timestamp, Rssi, Uuid);
			}
			finally
			{
				this.Leave();
			}
		}

		private void WatcherAdvertisementServiceSol32Frame(System.Object Sender, Int64 Address, Int64 Timestamp, 
			SByte Rssi, UInt32 Uuid)
		{
			this.Enter();
			try
			{
				this.DoAdvertisementServiceSol32Frame(Address, Timestamp, Rssi, Uuid);
			}
			finally
			{
				this.Leave();
			}
		}

		private void WatcherAdvertisementServiceSol128Frame(System.Object Sender, Int64 Address, Int64 Timestamp, 
			SByte Rssi, Guid Uuid)
		{
			this.Enter();
			try
			{
				this.DoAdvertisementServiceSol128Frame(Address, Timestamp, Rssi, Uuid);
			}
			finally
			{
				this.Leave();
			}
		}

		private void WatcherAdvertisementUuidFrame(System.Object Sender, Int64 Address, Int64 Timestamp, 
			SByte Rssi, Guid Uuid)
		{
			this.Enter();
			try
			{
				this.DoAdvertisementUuidFrame(Address, Timestamp, Rssi, Uuid);
			}
			finally
			{
				this.Leave();
			}
		}

		/// <summary>
		/// AltBeacon frames carry the same fields as proximity beacon frames plus the Reserved
		/// byte.
		/// </summary>
		private void WatcherAltBeaconFrame(System.Object Sender, Int64 Address, Int64 Timestamp, 
			SByte Rssi, UInt16 CompanyId, UInt16 Major, UInt16 Minor, Guid Uuid, SByte TxRssi, Byte Reserved, Byte[] Data)
		{
			this.Enter();
			try
			{
				this.DoAltBeaconFrame(Address, Timestamp, Rssi, CompanyId, Major, Minor, Uuid, TxRssi, Reserved, Data);
			}
			finally
			{
				this.Leave();
			}
		}

		/// <summary>
		/// Telemetry values (advertisement count, battery, seconds count, temperature) are passed
		/// on as received, together with the raw Data.
		/// </summary>
		private void WatcherEddystoneTlmFrame(System.Object Sender, Int64 Address, Int64 Timestamp, 
			SByte Rssi, UInt32 AdvCnt, UInt16 Batt, UInt32 SecCnt, Double Temp, Byte[] Data)
		{
			this.Enter();
			try
			{
				this.DoEddystoneTlmFrame(Address, Timestamp, Rssi, AdvCnt, Batt, SecCnt, Temp, Data);
			}
			finally
			{
				this.Leave();
			}
		}

		private void WatcherEddystoneUidFrame(System.Object Sender, Int64 Address, Int64 Timestamp, 
			SByte Rssi, SByte TxRssi, Guid Uuid, Byte[] Data)
		{
			this.Enter();
			try
			{
				this.DoEddystoneUidFrame(Address, Timestamp, Rssi, TxRssi, Uuid, Data);
			}
			finally
			{
				this.Leave();
			}
		}

		private void WatcherEddystoneUrlFrame(System.Object Sender, Int64 Address, Int64 Timestamp, 
			SByte Rssi, SByte TxRssi, String Url)
		{
			this.Enter();
			try
			{
				this.DoEddystoneUrlFrame(Address, Timestamp, Rssi, TxRssi, Url);
			}
			finally
			{
				this.Leave();
			}
		}

		private void WatcherManufacturerRawFrame(System.Object Sender, Int64 Address, Int64 Timestamp, 
			SByte Rssi, UInt16 CompanyId, Byte[] Data)
		{
			this.Enter();
			try
			{
				this.DoManufacturerRawFrame(Address, Timestamp, Rssi, CompanyId, Data);
			}
			finally
			{
				this.Leave();
			}
		}

		private void WatcherProximityBeaconFrame(System.Object Sender, Int64 Address, Int64 Timestamp, 
			SByte Rssi, UInt16 CompanyId, UInt16 Major, UInt16 Minor, Guid Uuid, SByte TxRssi, Byte[] Data)
		{
			this.Enter();
			try
			{
				this.DoProximityBeaconFrame(Address, Timestamp, Rssi, CompanyId, Major, Minor, Uuid, TxRssi, Data);
			}
			finally
			{
				this.Leave();
			}
		}

		private void WatcherStarted(System.Object Sender, EventArgs e)
		{
			this.Enter();
			try
			{
				this.DoStarted();
			}
			finally
			{
				this.Leave();
			}
		}

		/// <summary>
		/// Runs when the connection reports that scanning ended, whether Stop was called or the
		/// connection stopped on its own.
		/// </summary>
		private void WatcherStopped(System.Object Sender, EventArgs e)
		{
			this.Enter();
			try
			{
				// FActive is cleared before OnStopped fires so that a subscriber can call Start
				// from inside OnStopped; otherwise Start would return WCL_E_BEACON_WATCHER_ACTIVE.
				FActive = false;
				// The connection is detached from its radio while FWatcher still points at it,
				// before any restart can replace the field.
				FWatcher.Radio.RemoveConnection(FWatcher);
				this.DoStopped();
				// If a subscriber restarted the watcher during DoStopped, FActive is true again
				// and FWatcher now refers to the new connection, so it must be kept rather than
				// set to null.
				if (!FActive)
				{
					FWatcher = null;
				}
			}
			finally
			{
				this.Leave();
			}
		}


		/// <summary>
		/// The Do methods are virtual so subclasses can intercept a frame. Each raises its event
		/// only when a handler is attached, which avoids invoking a null delegate.
		/// </summary>
		protected virtual void DoAdvertisementFrameInformation(Int64 Address, Int64 Timestamp, 
			SByte Rssi, String Name, 
			soldeTixLeAdvertisementType PacketType, soldeTixLeAdvertisementFlag Flags)
		{
			if (this.OnAdvertisementFrameInformation != null)
			{
				this.OnAdvertisementFrameInformation(this, Address, Timestamp, Rssi, Name, PacketType, Flags);
			}
		}

		protected virtual void DoAdvertisementExtFrameInformation(Int64 Address, Int64 Timestamp, 
			SByte Rssi, soldeTixAddressType AddressType, 
			SByte TxPower, soldeTixLeExtendedFrameFlag Flags)
		{
			if (this.OnAdvertisementExtFrameInformation != null)
			{
				this.OnAdvertisementExtFrameInformation(this, Address, Timestamp, Rssi, 
					AddressType, TxPower, Flags);
			}
		}

		protected virtual void DoAdvertisementRawFrame(Int64 Address, Int64 Timestamp, 
			SByte Rssi, Byte DataType, Byte[] Data)
		{
			if (this.OnAdvertisementRawFrame != null)
			{
				this.OnAdvertisementRawFrame(this, Address, Timestamp, Rssi, DataType, Data);
			}
		}

		protected virtual void DoAdvertisementReceived(Int64 Address, Int64 Timestamp, 
			SByte Rssi, Byte[] Data)
		{
			if (this.OnAdvertisementReceived != null)
			{
				this.OnAdvertisementReceived(this, Address, Timestamp, Rssi, Data);
			}
		}

		protected virtual void DoAdvertisementService16DataFrame(Int64 Address, Int64 Timestamp, 
			SByte Rssi, UInt16 Uuid, Byte[] Data)
		{
			if (this.OnAdvertisementService16DataFrame != null)
			{
				this.OnAdvertisementService16DataFrame(this, Address, Timestamp, Rssi, Uuid, Data);
			}
		}

		protected virtual void DoAdvertisementService32DataFrame(Int64 Address, Int64 Timestamp, 
			SByte Rssi, UInt32 Uuid, Byte[] Data)
		{
			if (this.OnAdvertisementService32DataFrame != null)
			{
				this.OnAdvertisementService32DataFrame(this, Address, Timestamp, Rssi, Uuid, Data);
			}
		}

		protected virtual void DoAdvertisementService128DataFrame(Int64 Address, Int64 Timestamp, 
			SByte Rssi, Guid Uuid, Byte[] Data)
		{
			if (this.OnAdvertisementService128DataFrame != null)
			{
				this.OnAdvertisementService128DataFrame(this, Address, Timestamp, Rssi, Uuid, Data);
			}
		}

		protected virtual void DoAdvertisementServiceSol16Frame(Int64 Address, Int64 Timestamp, 
			SByte Rssi, UInt16 Uuid)
		{
			if (this.OnAdvertisementServiceSol16Frame != null)
			{
				this.OnAdvertisementServiceSol16Frame(this, Address, Timestamp, Rssi, Uuid);
			}
		}

		protected virtual void DoAdvertisementServiceSol32Frame(Int64 Address, Int64 Timestamp, 
			SByte Rssi, UInt32 Uuid)
		{
			if (this.OnAdvertisementServiceSol32Frame != null)
			{
				this.OnAdvertisementServiceSol32Frame(this, Address, Timestamp, Rssi, Uuid);
			}
		}

		protected virtual void DoAdvertisementServiceSol128Frame(Int64 Address, Int64 Timestamp, 
			SByte Rssi, Guid Uuid)
		{
			if (this.OnAdvertisementServiceSol128Frame != null)
			{
				this.OnAdvertisementServiceSol128Frame(this, Address, Timestamp, Rssi, Uuid);
			}
		}

		protected virtual void DoAdvertisementUuidFrame(Int64 Address, Int64 Timestamp, 
			SByte Rssi, Guid Uuid)
		{
			if (this.OnAdvertisementUuidFrame != null)
			{
				this.OnAdvertisementUuidFrame(this, Address, Timestamp, Rssi, Uuid);
			}
		}

		protected virtual void DoAltBeaconFrame(Int64 Address, Int64 Timestamp, 
			SByte Rssi, UInt16 CompanyId, UInt16 Major, UInt16 Minor, 
			Guid Uuid, SByte TxRssi, Byte Reserved, Byte[] Data)
		{
			if (this.OnAltBeaconFrame != null)
			{
				this.OnAltBeaconFrame(this, Address, Timestamp, Rssi, CompanyId, Major, Minor, Uuid, 
					TxRssi, Reserved, Data);
			}
		}

		protected virtual void DoEddystoneTlmFrame(Int64 Address, Int64 Timestamp, 
			SByte Rssi, UInt32 AdvCnt, UInt16 Batt, UInt32 SecCnt, Double Temp, Byte[] Data)
		{
			if (this.OnEddystoneTlmFrame != null)
			{
				this.OnEddystoneTlmFrame(this, Address, Timestamp, Rssi, 
					AdvCnt, Batt, SecCnt, Temp, Data);
			}
		}

		protected virtual void DoEddystoneUidFrame(Int64 Address, Int64 Timestamp, 
			SByte Rssi, SByte TxRssi, Guid Uuid, Byte[] Data)
		{
			if (this.OnEddystoneUidFrame != null)
			{
				this.OnEddystoneUidFrame(this, Address, Timestamp, Rssi, TxRssi, Uuid, Data);
			}
		}

		protected virtual void DoEddystoneUrlFrame(Int64 Address, Int64 Timestamp, 
			SByte Rssi, SByte TxRssi, String Url)
		{
			if (this.OnEddystoneUrlFrame != null)
			{
				this.OnEddystoneUrlFrame(this, Address, Timestamp, Rssi, TxRssi, Url);
			}
		}

		protected virtual void DoManufacturerRawFrame(Int64 Address, Int64 Timestamp, 
			SByte Rssi, UInt16 CompanyId, Byte[] Data)
		{
			if (this.OnManufacturerRawFrame != null)
			{
				this.OnManufacturerRawFrame(this, Address, Timestamp, Rssi, CompanyId, Data);
			}
		}

		protected virtual void DoProximityBeaconFrame(Int64 Address, Int64 Timestamp, 
			SByte Rssi, UInt16 CompanyId, UInt16 Major, UInt16 Minor, 
			Guid Uuid, SByte TxRssi, Byte[] Data)
		{
			if (this.OnProximityBeaconFrame != null)
			{
				this.OnProximityBeaconFrame(this, Address, Timestamp, Rssi, CompanyId, 
					Major, Minor, Uuid, TxRssi, Data);
			}
		}

		/// <summary>
		/// Raised from the connection's OnStarted, which Start subscribes before calling the
		/// connection's Start.
		/// </summary>
		protected virtual void DoStarted()
		{
			if (this.OnStarted != null)
			{
				this.OnStarted(this, EventArgs.Empty);
			}
		}

		protected virtual void DoStopped()
		{
			if (this.OnStopped != null)
			{
				this.OnStopped(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Starts idle with no connection and no subscribers; the explicit null assignments match
		/// the default field values.
		/// </summary>
		public soldeTixLeBeaconWatcher()
		{
			FActive = false;
			FWatcher = null;

			OnAdvertisementFrameInformation = null;
			OnAdvertisementExtFrameInformation = null;
			OnAdvertisementRawFrame = null;
			OnAdvertisementReceived = null;
			OnAdvertisementService16DataFrame = null;
			OnAdvertisementService32DataFrame = null;
			OnAdvertisementService128DataFrame = null;
			OnAdvertisementServiceSol16Frame = null;
			OnAdvertisementServiceSol32Frame = null;
			OnAdvertisementServiceSol128Frame = null;
			OnAdvertisementUuidFrame = null;

			OnEddystoneTlmFrame = null;
			OnEddystoneUidFrame = null;
			OnEddystoneUrlFrame = null;

			OnManufacturerRawFrame = null;

			OnProximityBeaconFrame = null;

			OnAltBeaconFrame = null;

			OnStarted = null;
			OnStopped = null;
		}

		/// <summary>
		/// Returns 0 on success, WCL_E_INVALID_ARGUMENT for a null radio,
		/// WCL_E_BEACON_WATCHER_ACTIVE while running, or the error code from CreateConnection or
		/// the connection's Start. Active scanning is the default mode.
		/// </summary>
		public Int32 Start(soldeTixRadio Radio, soldeTixLeScanningMode ScanningMode = soldeTixLeScanningMode.smActive)
		{
			int Result = 0;

			// The argument is checked before Enter, so a null radio returns at once without
			// touching component state.
			if (null == Radio)
			{
				return WCL_E_INVALID_ARGUMENT;
			}

			this.Enter();
			try
			{
				if (FActive)
				{
					return WCL_E_BEACON_WATCHER_ACTIVE;
				}

				wclCustomConnection Connection;
				// The cast below assumes the radio returns a beacon watcher connection for
				// ctBeaconWatcher. Any other type would throw InvalidCastException.
				Result = Radio.CreateConnection(soldeTixConnectionType.ctBeaconWatcher, out Connection);
				if (0 == Result)
				{
					FWatcher = (soldeTixLeBeaconWatcherConnection)Connection;
					// All handlers are attached before the connection starts, so frames and the
					// started notice raised once scanning begins reach this component.
					FWatcher.OnAdvertisementFrameInformation += WatcherAdvertisementFrameInformation;
					FWatcher.OnAdvertisementExtFrameInformation += WatcherAdvertisementExtFrameInformation;
					FWatcher.OnAdvertisementRawFrame += WatcherAdvertisementRawFrame;
					FWatcher.OnAdvertisementReceived += WatcherAdvertisementReceived;
					FWatcher.OnAdvertisementService16DataFrame += WatcherAdvertisementService16DataFrame;
					FWatcher.OnAdvertisementService32DataFrame += WatcherAdvertisementService32DataFrame;
					FWatcher.OnAdvertisementService128DataFrame += WatcherAdvertisementService128DataFrame;
					FWatcher.OnAdvertisementServiceSol16Frame += WatcherAdvertisementServiceSol16Frame;
					FWatcher.OnAdvertisementServiceSol32Frame += WatcherAdvertisementServiceSol32Frame;
					FWatcher.OnAdvertisementServiceSol128Frame += WatcherAdvertisementServiceSol128Frame;
					FWatcher.OnAdvertisementUuidFrame += WatcherAdvertisementUuidFrame;

					FWatcher.OnAltBeaconFrame += WatcherAltBeaconFrame;

					FWatcher.OnEddystoneTlmFrame += WatcherEddystoneTlmFrame;
					FWatcher.OnEddystoneUidFrame += WatcherEddystoneUidFrame;
					FWatcher.OnEddystoneUrlFrame += WatcherEddystoneUrlFrame;

					FWatcher.OnManufacturerRawFrame += WatcherManufacturerRawFrame;

					FWatcher.OnProximityBeaconFrame += WatcherProximityBeaconFrame;

					FWatcher.OnStarted += WatcherStarted;
					FWatcher.OnStopped += WatcherStopped;

					Result = FWatcher.Start(ScanningMode);

					// Registration is called for success and failure alike and receives the start
					// result code.
					Radio.RegisterConnection(FWatcher, Result);

					// On failure the connection reference is dropped and FActive stays false, so
					// the caller can call Start again.
					if (0 != Result)
					{
						FWatcher = null;
					}
					else
					{
						FActive = true;
					}
				}
			}
			finally
			{
				this.Leave();
			}

			// Still 0 here only when both CreateConnection and the connection's Start succeeded.
			return Result;
		}

		/// <summary>
		/// Only asks the connection to stop. FActive and FWatcher are reset later in
		/// WatcherStopped, when the connection raises OnStopped.
		/// </summary>
		public Int32 Stop()
		{
			this.Enter();
			try
			{
				// Tests the connection rather than FActive, so Stop is forwarded even in the
				// window after the stop handler cleared FActive and before it released the
				// connection.
				if (null != FWatcher)
				{
					return FWatcher.Stop();
				}

				return WCL_E_BEACON_WATCHER_NOT_ACTIVE;
			}
			finally
			{
				this.Leave();
			}
		}

		/// <summary>
		/// Reports false when no connection exists, rather than throwing.
		/// </summary>
		public bool Monitoring { get { this.Enter(); try { if (null != FWatcher) { return FWatcher.Monitoring; } return false; } finally { this.Leave(); } } }

		/// <summary>
		/// Null and active scanning are the idle defaults. smActive matches the default argument of
		/// Start.
		/// </summary>
		public soldeTixRadio Radio { get { this.Enter(); try { if (null != FWatcher) { return FWatcher.Radio; } return null; } finally { this.Leave(); } } }
		public soldeTixLeScanningMode ScanningMode { get { this.Enter(); try { if (null != FWatcher) { return FWatcher.ScanningMode; } return soldeTixLeScanningMode.smActive; } finally { this.Leave(); } } }

		/// <summary>
		/// Public frame events: each is raised with this component as sender and the fields decoded
		/// by the connection.
		/// </summary>
		public event soldeTixLeAdvertisementFrameInformationEvent OnAdvertisementFrameInformation;
		public event soldeTixLeAdvertisementExtFrameInformationEvent OnAdvertisementExtFrameInformation;
		public event soldeTixLeAdvertisementRawFrameEvent OnAdvertisementRawFrame;
		public event soldeTixLeAdvertisementReceivedEvent OnAdvertisementReceived;
		public event soldeTixLeAdvertisementService16DataFrameEvent OnAdvertisementService16DataFrame;
		public event soldeTixLeAdvertisementService32DataFrameEvent OnAdvertisementService32DataFrame;
		public event soldeTixLeAdvertisementService128DataFrameEvent OnAdvertisementService128DataFrame;
		public event soldeTixLeAdvertisementServiceSol16FrameEvent OnAdvertisementServiceSol16Frame;
		public event soldeTixLeAdvertisementServiceSol32FrameEvent OnAdvertisementServiceSol32Frame;
		public event soldeTixLeAdvertisementServiceSol128FrameEvent OnAdvertisementServiceSol128Frame;
		public event soldeTixLeAdvertisementUuidFrameEvent OnAdvertisementUuidFrame;
		public event soldeTixLeAltBeaconFrameEvent OnAltBeaconFrame;
		public event soldeTixLeEddystoneTlmFrameEvent OnEddystoneTlmFrame;
		public event soldeTixLeEddystoneUidFrameEvent OnEddystoneUidFrame;
		public event soldeTixLeEddystoneUrlFrameEvent OnEddystoneUrlFrame;
		public event soldeTixLeManufacturerRawFrameEvent OnManufacturerRawFrame;
		public event soldeTixLeProximityBeaconFrameEvent OnProximityBeaconFrame;

		public event EventHandler OnStarted;
		public event EventHandler OnStopped;

	}

	/// <summary>
	/// Broadcasts a list of LE advertisements through a soldeTixLeAdvertiserConnection. The list
	/// and the advertising settings are kept locally and copied to the connection when Start runs.
	/// </summary>
	public class soldeTixLeAdvertiser : soldeTixComponent
	{
		/// <summary>
		/// Codes for a bad argument or index, for a change attempted while running, and for Stop
		/// with no connection.
		/// </summary>
		private const Int32 WCL_E_INVALID_ARGUMENT = 0x00010000;
		private const Int32 WCL_E_ADVERTISER_ACTIVE = 0x00051033;
		private const Int32 WCL_E_ADVERTISER_NOT_ACTIVE = 0x00051034;

		/// <summary>
		/// True from a successful Start until AdvertiserStopped. While it is true, Add, Clear and
		/// Delete are refused, so the list stays fixed during a session.
		/// </summary>
		private bool FActive;
		private List<soldeTixLeAdvertisement> FAdvertisements;
		private soldeTixLeAdvertiserConnection FAdvertiser;
		/// <summary>
		/// Copied to the connection on Start. Unlike the other settings, it is also forwarded to a
		/// live connection when it changes.
		/// </summary>
		private Byte FMultiplier;
		private bool FAnonymous;
		private bool FIncludeTxRssi;
		/// <summary>
		/// -127 is the default and is accepted by the PreferredTxRssi range check even though it
		/// lies outside -100..20.
		/// </summary>
		private SByte FPreferredTxRssi;
		private bool FUseExtendedAdvertisement;

		/// <summary>
		/// An advertisement is accepted only if it yields at least one frame and every frame has
		/// non-empty Data. For example, two frames where the second has Data of length 0 return
		/// WCL_E_INVALID_ARGUMENT. Add calls it before Enter because it reads only the argument.
		/// </summary>
		private int CheckAdvertisement(soldeTixLeAdvertisement Advertisement)
		{
			if (null == Advertisement)
			{
				return WCL_E_INVALID_ARGUMENT;
			}

			soldeTixLeAdvertisementFrame[] Frames;
			Advertisement.GetFrames(out Frames);
			if ((null == Frames) || (0 == Frames.Length))
			{
				return WCL_E_INVALID_ARGUMENT;
			}

			foreach (soldeTixLeAdvertisementFrame Frame in Frames)
			{
				if ((null == Frame.Data) || (0 == Frame.Data.Length))
				{
					return WCL_E_INVALID_ARGUMENT;
				}
			}

			return 0;
		}

		/// <summary>
		/// Index in the begin, end and error handlers is passed through unchanged from the
		/// connection.
		/// </summary>
		private void AdvertisingBegin(System.Object Sender, Int32 Index)
		{
			this.Enter();
			try
			{
				this.DoAdvertisingBegin(Index);
			}
			finally
			{
				this.Leave();
			}
		}

		private void AdvertisingEnd(System.Object Sender, Int32 Index)
		{
			this.Enter();
			try
			{
				this.DoAdvertisingEnd(Index);
			}
			finally
			{
				this.Leave();
			}
		}

		private void AdvertisingError(System.Object Sender, Int32 Index, Int32 Error)
		{
			this.Enter();
			try
			{
				this.DoAdvertisingError(Index, Error);
			}
			finally
			{
				this.Leave();
			}
		}

		private void AdvertiserStarted(System.Object Sender, EventArgs e)
		{
			this.Enter();
			try
			{
				this.DoStarted();
			}
			finally
			{
				this.Leave();
			}
		}

		/// <summary>
		/// Same order as the watcher's stop handler: FActive is cleared before OnStopped so a
		/// subscriber can restart, and the connection is released only if no restart happened.
		/// </summary>
		private void AdvertiserStopped(System.Object Sender, EventArgs e)
		{
			this.Enter();
			try
			{
				FActive = false;
				FAdvertiser.Radio.RemoveConnection(FAdvertiser);
				this.DoStopped();
				// A restart inside DoStopped leaves FActive true and FAdvertiser pointing at the
				// new connection, so the reference is kept.
				if (!FActive)
				{
					FAdvertiser = null;
				}
			}
			finally
			{
				this.Leave();
			}
		}

		protected virtual void DoAdvertisingBegin(Int32 Index)
		{
			if (this.OnAdvertisingBegin != null)
			{
				this.OnAdvertisingBegin(this, Index);
			}
		}

		protected virtual void DoAdvertisingEnd(Int32 Index)
		{
			if (this.OnAdvertisingEnd != null)
			{
				this.OnAdvertisingEnd(this, Index);
			}
		}

		protected virtual void DoAdvertisingError(Int32 Index, Int32 Error)
		{
			if (this.OnAdvertisingError != null)
			{
				this.OnAdvertisingError(this, Index, Error);
			}
		}

		protected virtual void DoStarted()
		{
			if (this.OnStarted != null)
			{
				this.OnStarted(this, EventArgs.Empty);
			}
		}

		protected virtual void DoStopped()
		{
			if (this.OnStopped != null)
			{
				this.OnStopped(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Defaults: multiplier 1, not anonymous, no TX RSSI included, preferred TX RSSI -127,
		/// legacy rather than extended advertising, and an empty list.
		/// </summary>
		public soldeTixLeAdvertiser()
		{
			FActive = false;
			FAdvertisements = new List<soldeTixLeAdvertisement>();
			FAdvertiser = null;
			FMultiplier = 1;
			FAnonymous = false;
			FIncludeTxRssi = false;
			FPreferredTxRssi = -127;
			FUseExtendedAdvertisement = false;

			OnAdvertisingBegin = null;
			OnAdvertisingEnd = null;
			OnAdvertisingError = null;

			OnStarted = null;
			OnStopped = null;
		}

		/// <summary>
		/// Asks the connection to stop, tries to empty the list and drops the list reference when
		/// the object is finalized.
		/// </summary>
		~soldeTixLeAdvertiser()
		{
			this.Stop();
			this.Clear();
			FAdvertisements = null;
		}

		/// <summary>
		/// Validation runs first, so an invalid advertisement returns WCL_E_INVALID_ARGUMENT even
		/// while the advertiser is running.
		/// </summary>
		public Int32 Add(soldeTixLeAdvertisement Advertisement)
		{
			int Result = CheckAdvertisement(Advertisement);
			if (0 != Result)
			{
				return Result;
			}

			this.Enter();
			try
			{
				if (FActive)
				{
					return WCL_E_ADVERTISER_ACTIVE;
				}

				// The same advertisement object can be added more than once; duplicates are not
				// checked.
				FAdvertisements.Add(Advertisement);
			}
			finally
			{
				this.Leave();
			}

			return 0;
		}

		/// <summary>
		/// Returns WCL_E_ADVERTISER_ACTIVE and leaves the list untouched while running.
		/// </summary>
		public Int32 Clear()
		{
			this.Enter();
			try
			{
				if (FActive)
				{
					return WCL_E_ADVERTISER_ACTIVE;
				}

				FAdvertisements.Clear();
			}
			finally
			{
				this.Leave();
			}

			return 0;
		}

		public Int32 Delete(Int32 Index)
		{
			this.Enter();
			try
			{
				// The index is checked before the running state, so with Count 3 an Index of 3
				// returns WCL_E_INVALID_ARGUMENT even while active.
				if ((Index < 0) || (Index >= FAdvertisements.Count))
				{
					return WCL_E_INVALID_ARGUMENT;
				}

				if (FActive)
				{
					return WCL_E_ADVERTISER_ACTIVE;
				}

				FAdvertisements.RemoveAt(Index);
			}
			finally
			{
				this.Leave();
			}

			return 0;
		}

		/// <summary>
		/// Same flow as the watcher's Start. The settings are pushed to the connection before its
		/// Start, so they apply to this advertising session.
		/// </summary>
		public Int32 Start(soldeTixRadio Radio)
		{
			int Result = 0;

			if (null == Radio)
			{
				return WCL_E_INVALID_ARGUMENT;
			}

			this.Enter();
			try
			{
				if (FActive)
				{
					return WCL_E_ADVERTISER_ACTIVE;
				}

				wclCustomConnection Connection;
				Result = Radio.CreateConnection(soldeTixConnectionType.ctLeAdvertiser, out Connection);
				if (0 == Result)
				{
					FAdvertiser = (soldeTixLeAdvertiserConnection)Connection;
					FAdvertiser.OnAdvertisingBegin += AdvertisingBegin;
					FAdvertiser.OnAdvertisingEnd += AdvertisingEnd;
					FAdvertiser.OnAdvertisingError += AdvertisingError;

					FAdvertiser.OnStarted += AdvertiserStarted;
					FAdvertiser.OnStopped += AdvertiserStopped;

					FAdvertiser.Multiplier = FMultiplier;
					FAdvertiser.Anonymous = FAnonymous;
					FAdvertiser.IncludeTxRssi = FIncludeTxRssi;
					FAdvertiser.PreferredTxRssi = FPreferredTxRssi;
					FAdvertiser.UseExtendedAdvertisement = FUseExtendedAdvertisement;

					// The connection receives the whole advertisement list; an empty list is not
					// rejected here, and any error comes back from the connection.
					Result = FAdvertiser.Start(FAdvertisements);

					Radio.RegisterConnection(FAdvertiser, Result);

					// On failure the connection is dropped and FActive stays false, so settings
					// and list can still be changed and Start retried.
					if (0 != Result)
					{
						FAdvertiser = null;
					}
					else
					{
						FActive = true;
					}
				}
			}
			finally
			{
				this.Leave();
			}

			return Result;
		}

		/// <summary>
		/// Only requests the stop. Clearing FActive, detaching from the radio and raising OnStopped
		/// happen later in AdvertiserStopped.
		/// </summary>
		public Int32 Stop()
		{
			this.Enter();
			try
			{
				if (null != FAdvertiser)
				{
					return FAdvertiser.Stop();
				}

				return WCL_E_ADVERTISER_NOT_ACTIVE;
			}
			finally
			{
				this.Leave();
			}
		}

		/// <summary>
		/// Unlike the Int32-returning methods, an out-of-range index here throws
		/// wclEInvalidArgument instead of returning a code.
		/// </summary>
		public soldeTixLeAdvertisement this[Int32 Index]
		{
			get
			{
				this.Enter();
				try
				{
					if ((Index < 0) || (Index >= FAdvertisements.Count))
					{
						throw new wclCommon.wclEInvalidArgument("The index is out of range.");
					}

					return FAdvertisements[Index];
				}
				finally
				{
					this.Leave();
				}
			}
		}

		/// <summary>
		/// False when no connection exists. Otherwise the connection's own state is reported.
		/// </summary>
		public bool Advertising { get { this.Enter(); try { if (null != FAdvertiser) { return FAdvertiser.Advertising; } return false; } finally { this.Leave(); } } }
		public Int32 Count { get { this.Enter(); try { return FAdvertisements.Count; } finally { this.Leave(); } } }
		/// <summary>
		/// The getter reads the field without Enter. The setter runs under Enter and applies a
		/// changed value to a running connection right away.
		/// </summary>
		public byte Multiplier
		{
			get
			{
				return FMultiplier;
			}
			set
			{
				this.Enter();
				try
				{
					if (value != FMultiplier)
					{
						FMultiplier = value;
						if (null != FAdvertiser)
						{
							FAdvertiser.Multiplier = FMultiplier;
						}
					}
				}
				finally
				{
					this.Leave();
				}
			}
		}
		public soldeTixRadio Radio { get { this.Enter(); try { if (null != FAdvertiser) { return FAdvertiser.Radio; } return null; } finally { this.Leave(); } } }
		/// <summary>
		/// Setting the current value is a no-op even while running. A different value throws
		/// wclEBluetoothLeBeacon while active, because these settings reach the connection only in
		/// Start.
		/// </summary>
		public bool Anonymous { get { return FAnonymous; } set { if (value != FAnonymous) { if (FActive) { throw new wclEBluetoothLeBeacon("Bluetooth LE Advertiser is running."); } FAnonymous = value; } } }
		public bool IncludeTxRssi { get { return FIncludeTxRssi; } set { if (value != FIncludeTxRssi) { if (FActive) { throw new wclEBluetoothLeBeacon("Bluetooth LE Advertiser is running."); } FIncludeTxRssi = value; } } }
		/// <summary>
		/// Values -126..-101 and values above 20 are rejected. -128, -127 and -100..20 pass. For
		/// example, -110 throws, while -127 (the default) and 20 are stored.
		/// </summary>
		public sbyte PreferredTxRssi { get { return FPreferredTxRssi; } set { if (value != FPreferredTxRssi) { if (FActive) { throw new wclEBluetoothLeBeacon("Bluetooth LE Advertiser is running."); } if (((value > -127) && (value < -100)) || (value > 20)) { throw new wclEInvalidArgument("The TX RSSI value must be in range betwee -100 and +20"); } FPreferredTxRssi = value; } } }
		public bool UseExtendedAdvertisement { get { return FUseExtendedAdvertisement; } set { if (value != FUseExtendedAdvertisement) { if (FActive) { throw new wclEBluetoothLeBeacon("Bluetooth LE Advertiser is running."); } FUseExtendedAdvertisement = value; } } }

		/// <summary>
		/// Begin and end pass the advertisement index. The error event adds the error code reported
		/// by the connection.
		/// </summary>
		public event soldeTixLeAdvertiserAdvertisementEvent OnAdvertisingBegin;
		public event soldeTixLeAdvertiserAdvertisementEvent OnAdvertisingEnd;
		public event soldeTixLEAdvertiserAdvertisingError OnAdvertisingError;

		/// <summary>
		/// Raised from the connection's notices. OnStopped fires after FActive is cleared, so Start
		/// may be called from it.
		/// </summary>
		public event EventHandler OnStarted;
		public event EventHandler OnStopped;

	}

}
