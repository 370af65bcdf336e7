/*
 * Android side of the Dalmero iSMP plugin. EAManagement registers a receiver for PCL service state
 * broadcasts, activates a paired Bluetooth companion and binds to PclService before running the
 * base initialisation. TerminateAsync undoes the binding and the registration after the base
 * teardown. Connection status lives in the inherited connectionStatus field and is changed only
 * through UpdateConnectionStatusAndNotifyIfChanged. BarcodeReader drives the scanner through the
 * shared pclServiceConnection, so it needs InitAsync to have bound first; after TerminateAsync
 * that connection is null.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Runtime;
using Com.Ingenico.Pclservice;
using Com.Ingenico.Pclutilities;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.Dalmero.iSMP.Switch;
using MelveDex.Plugin.Dalmero.iSMP.Droid.BRReceiver;
using MelveDex.Core;
using System.Linq;

namespace MelveDex.Plugin.Dalmero.iSMP.Droid
{
	public class EAManagement : EAManagementSwitch, IEAManagement
	{
		private const string FILE_NAME = "pairing_addr.txt";

		private bool isBoundToPclService = false;

		internal PclServiceConnection pclServiceConnection { get; set; }

		private ConnectionStateReceiver csr;

		internal EAManagement(IDAL dal, ISettingsService settingsService) : base(dal, settingsService) {}

		public EAManagement(string id) : this(new DAL(), new SettingsService($"MelveDex.Plugin.Dalmero.iSMP-{id}")) {}
		
		public override async Task InitAsync()
		{
			Log(LoggingLevel.Trace, "InitAsync()");

			Log(LoggingLevel.Trace, $"Plugin: Dalmero Android");

			// Setup runs only when the inherited status is not Disconnected. Otherwise no
			// receiver, companion or binding is created, and base InitAsync is not awaited.
			if(connectionStatus == ConnectionStatus.Disconnected) return;

			Context context = Application.Context;

			// The receiver is registered before the service is bound, so it is already listening
			// for broadcasts sent once the service starts.
			RegisterToConnectionEvent(context);
			ActivateCompanion(context);
			BindToPclService(context);

			await base.InitAsync();
		}

		private void RegisterToConnectionEvent(Context context)
		{
			// Register for connection event
			csr = new ConnectionStateReceiver(this);
            context.RegisterReceiver(csr, new IntentFilter("com.ingenico.pclservice.intent.action.STATE_CHANGED"));
		}

		private void BindToPclService(Context context)
		{
			// Start the PCL service
			pclServiceConnection = new PclServiceConnection(this);

			Intent intent = new Intent(context, typeof(PclService));
			intent.PutExtra("PACKAGE_NAME", context.PackageName);
			// ActivateCompanion passes the same FILE_NAME to PclUtilities, so both use one file
			// name.
			intent.PutExtra("FILE_NAME", FILE_NAME);

			// AutoCreate starts the service if it is not running. The stored result decides
			// whether TerminateAsync unbinds.
			isBoundToPclService = context.BindService(intent, pclServiceConnection, Bind.AutoCreate);

			if (isBoundToPclService)
			{
				Log(LoggingLevel.Trace, "PclService is now bound and ready");
			}
			else
			{
				Log(LoggingLevel.Error, "Failed to bind to PclService");
			}
		}

		private void ActivateCompanion(Context context)
		{
			PclUtilities pclutilities = new PclUtilities(context, context.PackageName, FILE_NAME);
            System.Collections.Generic.ICollection<PclUtilities.BluetoothCompanion> paired = pclutilities.PairedCompanions;
            // With several paired companions, only the first one enumerated is activated.
            if (paired != null && paired.Count > 0)
            {
                //currently selects the first paired companion
                PclUtilities.BluetoothCompanion companion = paired.First();
                companion.Activate();
                Log(LoggingLevel.Debug, $"Device: {companion.Name}");
            }
            else
            {
                Log(LoggingLevel.Debug, $"No device connected");
            }
		}

		public override async Task TerminateAsync()
		{
			Log(LoggingLevel.Trace, "TerminateAsync()");

			// The base teardown is awaited before the service is unbound and the receiver is
			// unregistered.
			await base.TerminateAsync();

			if (isBoundToPclService)
			{
				Application.Context.UnbindService(pclServiceConnection);

				pclServiceConnection = null;
				isBoundToPclService = false;
			}

			Context context = Application.Context;
			if (csr != null)
			{
				context.UnregisterReceiver(csr);
				csr = null;
			}
		}

		public override IEFT GetEFT()
		{
			Log(LoggingLevel.Trace, "GetEFT()");
			return new EFT(this);
		}

		public override IBarcodeReaderService GetBarcodeReaderService()
		{
			Log(LoggingLevel.Trace, "GetBarcodeReaderService()");
			return new BarcodeReader(this);
		}

		internal void UpdateConnectionStatusAndNotifyIfChanged(ConnectionStatus status)
		{
			// An event is raised only on a real change. For example, Connected reported again
			// while already Connected is ignored.
			if (connectionStatus != status)
			{
				connectionStatus = status;
				OnConnectionStatusChanged(status);
                Log(LoggingLevel.Debug, "Connection status updated to:" + status.ToString());
			}
		}

		public async Task<ConnectionStatus> GetConnectionStatusAsync()
		{
			Log(LoggingLevel.Trace, "GetConnectionStatusAsync()");
			// The query runs on a thread-pool thread, so any change event from
			// UpdateConnectionStatusAndNotifyIfChanged is raised on that thread.
			return await Task.Run(() =>
			{
				ConnectionStatus res = pclServiceConnection.isCompanionConnected();
				UpdateConnectionStatusAndNotifyIfChanged(res);
				return res;
			});
		}

	}

	public class BarcodeReader : IBarcodeReaderService
	{
		private EAManagement eaManagement;

		public BarcodeReader(IEAManagement eaManagement)
		{
			// The `as` cast leaves the field null for any IEAManagement that is not an
			// EAManagement, and every later call through it depends on that field.
			this.eaManagement = eaManagement as EAManagement;
		}

		// always physical
		public bool IsHardwareBarcodeReader => true;

		public bool ManualScanning => true;

		public event BarcodeEventHandler BarcodeRead;

		/// <summary>
		/// Overrides event.
		/// TRUE > Set this only if plugin will handle all scanning.
		/// When TRUE dont forget to fire barcode events.
		/// </summary>
		public bool OverrideScanEvent()
		{
			// Returning false leaves scanning to the caller, so the plugin does not have to fire
			// BarcodeRead itself.
			return false;
		}

		public void SetMode(ScanMode mode)
		{
			byte[] bufferRc = new byte[100];
			eaManagement.pclServiceConnection.SetBarcodeReaderMode(MyBRReceiver.BarcodeConstants.READER_MODE, bufferRc);
		}

		public void PowerOn()
		{
			// The callback is registered before the mode is set and the reader is opened. If
			// OpenBarcode fails, the exception is thrown with the receiver still registered.
			eaManagement.pclServiceConnection.InitBarcodeReceiver(OnBarcodeScanned);
			SetMode(ScanMode.Scanning);
			if (!eaManagement.pclServiceConnection.OpenBarcode())
			{
				throw new BarcodeException(BarcodeException.BRErrorCode.BR_ERR_NO_READER, "Could not open connection with Barcode Reader");
			}
		}

		public void PowerOff()
		{
			eaManagement.pclServiceConnection.ReleaseBarcodeReceiver();
		}

		public void OnBarcodeScanned(string code, BarcodeType type)
		{
			eaManagement.Log(LoggingLevel.Warning, "OnBarcodeScanned event fired");
			// With no subscribers, the scanned code is dropped after logging.
			BarcodeRead?.Invoke(code, type);
		}
	}
}
