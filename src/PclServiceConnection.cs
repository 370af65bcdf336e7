/*
 * Wraps a bound PCL service so the plugin can use its barcode reader and status calls.
 * OnServiceConnected keeps the service instance from the binder and adds a set of dynamic bridges,
 * and OnServiceDisconnected clears that instance again. Barcode use follows an order:
 * InitBarcodeReceiver registers a broadcast receiver that routes scans to the caller's handler,
 * then OpenBarcode opens the reader, and ReleaseBarcodeReceiver closes it and unregisters the
 * receiver. isCompanionConnected polls the service's server status.
 */
using System;
using Android.Content;
using Android.OS;
using Com.Ingenico.Pclservice;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Domain;
using MelveDex.Plugin.Dalmero.iSMP.Droid;
using MelveDex.Plugin.Dalmero.iSMP.Droid.BRReceiver;
using Android.Widget;

namespace MelveDex.Plugin.Dalmero.iSMP.Droid {
    namespace BRReceiver {
        /// <summary>
        /// Receives barcode broadcasts from the service and raises BarcodeDataReceived for each one
        /// that is not a reader-closed notice.
        /// </summary>
        public class MyBRReceiver : BroadcastReceiver {
            public event BarcodeEventHandler BarcodeDataReceived;

            public override void OnReceive (Context context, Intent intent) {
                string action = intent.Action;

                // The filter also admits the BARCODE_CLOSED action, which is not a scan, so it is
                // skipped here rather than read as barcode data.
                if(!action.Equals(ActionList.BarcodeClosed)) {
                    byte[] barcode = intent.GetByteArrayExtra("barcode");
                    string barcode_str = System.Text.Encoding.Default.GetString(barcode);
                    int barcode_symbology = intent.GetIntExtra("barcode_symbology", -2);
                    // The bytes are decoded with the platform default encoding, and every scan is
                    // reported with BarcodeType.Unknown.
                    BarcodeDataReceived?.Invoke(barcode_str, BarcodeType.Unknown);
				}
            }

            internal static class BarcodeConstants {
                public const int BCR_SETUP = 0x00;
                public const int READER_MODE = 0x00;
                public const int SCAN_BEEP = 1;
                public const int IMAGER_MODE = 0x00;
                public const int ILLUMINATION_MODE = 0x00;
                public const int BEEP_FREQUENCY = 1000;
                public const int BEEP_DURATION = 100;
                public const int LIGHTING_MODE = 0x00;
                public static bool ENABLE_TRIGGER = true;
            }

            internal static class ActionList {
                public static string BarcodeClosed = "com.ingenico.pclservice.action.BARCODE_CLOSED";
                public static string ReaderMode = "com.ingenico.pclservice.action.READER_MODE";
                public static string BarcodeEvent = "com.ingenico.pclservice.action.BARCODE_EVENT";
                public static string ScanBeep = "com.ingenico.pclservice.action.SCAN_BEEP";
                public static string BeepFrequency = "com.ingenico.pclservice.action.BEEP_FREQUENCY";
                public static string BeepDuration = "com.ingenico.pclservice.action.BEEP_DURATION";
                public static string LightingMode = "com.ingenico.pclservice.action.LIGHTING_MODE";
            }
        }
    }

    public class PclServiceConnection : Java.Lang.Object, IServiceConnection {
        /// <summary>
        /// Set from the binder in OnServiceConnected and cleared in OnServiceDisconnected;
        /// OpenBarcode and isCompanionConnected test it for null before use.
        /// </summary>
        public PclService pclService;
        /// <summary>
        /// Non-null exactly while a receiver is registered on the service, which keeps registration
        /// and unregistration from happening twice.
        /// </summary>
        MyBRReceiver brReceiver;
        EAManagement eam;

        public PclServiceConnection (EAManagement eaManagement) {
            eam = eaManagement;
        }

        // IServiceConnection
        public void OnServiceConnected (ComponentName name, IBinder service) {
            eam.Log (LoggingLevel.Normal, "PclService callback - onServiceConnected");
            PclService.LocalBinder binder = (PclService.LocalBinder) service;
            pclService = binder.Service; // get a reference to the service instance

            // Bridge failures are logged as warnings and not rethrown, so pclService stays set and
            // usable even if a bridge could not be added.
            try {
                pclService.AddDynamicBridge (443, 1);
                pclService.AddDynamicBridge (9999, 1);
                pclService.AddDynamicBridge (9034, 1);
                pclService.AddDynamicBridge (9046, 1);
                pclService.AddDynamicBridge (9039, 1);
                pclService.AddDynamicBridgeLocal (9599, 1);
                eam.Log (LoggingLevel.Normal, "PclService - Dynamic bridges added");
            } catch (System.Exception e) {
                eam.Log (LoggingLevel.Warning, "Adding dynamic bridge failed: " + e.Message);
            }
        }

        public void OnServiceDisconnected (ComponentName name) {
            eam.Log (LoggingLevel.Normal, "PclService callback - OnServiceDisconnected");
            pclService = null;
        }

        // utility functions to access PCLService functions
        // Barcode
        public void InitBarcodeReceiver (BarcodeEventHandler OnBarcodeScanned) {
            eam.Log (LoggingLevel.Normal, "PclService.InitBarcodeReceiver");
            // Repeated calls do nothing once a receiver exists, so a handler passed on a later
            // call is not attached.
            if (brReceiver == null) {
                brReceiver = new MyBRReceiver ();
                IntentFilter filter = new IntentFilter (MyBRReceiver.ActionList.BarcodeEvent);
                filter.AddAction (MyBRReceiver.ActionList.BarcodeClosed);
                pclService.RegisterReceiver (brReceiver, filter);
                brReceiver.BarcodeDataReceived += OnBarcodeScanned;
            }
        }

        public void SetBarcodeReaderMode (int mode, byte[] result) {
            eam.Log (LoggingLevel.Normal, "PclService.SetBarcodeReaderMode");
            // The boolean outcome is only logged, not returned to the caller.
            bool success = pclService.BcrSetReaderMode (mode, result);
            eam.Log (LoggingLevel.Verbose, "Reader Mode success=" + success);
        }

        public void ReleaseBarcodeReceiver () {
            eam.Log (LoggingLevel.Normal, "PclService.ReleaseBarcodeReceiver");
            if (brReceiver != null) {
                try {
                    byte[] result = new byte[1];
                    // The reader is closed before unregistering; if closing throws, the error is
                    // rethrown as a BarcodeException and brReceiver stays registered.
                    pclService.CloseBarcode (result);
                } catch (System.Exception e) {
                    eam.Log (LoggingLevel.Error, e.Message);
                    throw new BarcodeException (BarcodeException.BRErrorCode.GenericError, e.Message);
                }
                pclService.UnregisterReceiver (brReceiver);
                brReceiver = null;
            }
        }

        /// <summary>
        /// Calls the OpenBarcode function and returns the status
        /// </summary>
        /// <returns><c>true</c>, if success was opened, <c>false</c> otherwise.</returns>
        public bool OpenBarcode () {
            eam.Log (LoggingLevel.Normal, "PclService.OpenBarcode");

            if (pclService != null) {
                byte[] result = new byte[1];
                try {
                    var status = pclService.OpenBarcode (result);
                    eam.Log (LoggingLevel.Normal, string.Format ("OpenBarcode result {0}: array {1}", status.ToString (), result[0].ToString ()));
                    // Success needs both a true return and a zero first byte; for example, status
                    // true with result[0] of 1 returns false.
                    if (!status || result[0] != 0)
                        return false;
                } catch (System.Exception e) {
                    eam.Log (LoggingLevel.Error, e.Message);
                    throw new BarcodeException (BarcodeException.BRErrorCode.GenericError, e.Message);
                }
                return true;
            }
            // Reached only when the service is not bound, reported as InvalidConnection rather
            // than as a false return.
            throw new BarcodeException (BarcodeException.BRErrorCode.InvalidConnection, "Cannot open PCL service");
        }

        public ConnectionStatus isCompanionConnected () {
            eam.Log (LoggingLevel.Normal, "isCompanionConnected - entered");

            // Starts as Disconnected, so an unbound service or a failed status read reports
            // Disconnected.
            var connectionStatus = ConnectionStatus.Disconnected;
            if (pclService != null) {
                byte[] result = new byte[1];
                // Connected requires ServerStatus to return true and write 16 into the first byte;
                // any other byte value leaves the status Disconnected.
                if (pclService.ServerStatus (result) && result[0] == 16) {
                    connectionStatus = ConnectionStatus.Connected;
                }
            }

            eam.Log(LoggingLevel.Normal, "Companion is " + connectionStatus);
            return connectionStatus;
        }
    }
}
