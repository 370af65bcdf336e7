// Stand-in for Ingenico's PCL utilities and PCL service, and for the iSMP terminal that the service reaches
// over Bluetooth (neither a terminal nor Bluetooth is here): the phone's paired terminals are a list that the
// example or a test fills, and each terminal's side (scan trigger, dropped link) is a call on its companion.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Android.OS;
using Com.Ingenico.Pclservice;

namespace Com.Ingenico.Pclutilities {
    public class PclUtilities {
        // The terminals paired with the phone.
        public static readonly List<BluetoothCompanion> Paired = new List<BluetoothCompanion> ();

        readonly string pairingFile;

        public PclUtilities (Context context, string packageName, string fileName) {
            pairingFile = Path.Combine (context.FilesDir, fileName);
        }

        public ICollection<BluetoothCompanion> PairedCompanions {
            get {
                foreach (var companion in Paired) companion.pairingFile = pairingFile;
                return Paired;
            }
        }

        public class BluetoothCompanion {
            internal string pairingFile;

            public BluetoothCompanion (string name, string address) { Name = name; Address = address; }

            public string Name { get; }
            public string Address { get; }

            // The PCL service linked to this terminal, or null.
            public PclService Link { get; internal set; }

            public void Activate () => File.WriteAllText (pairingFile, Address);

            // The terminal's side.
            public void PressTrigger (string code) => Link?.Scanned (code);
            public void DropLink () => Link?.LinkDropped ();
        }
    }
}

namespace Com.Ingenico.Pclservice {
    using Com.Ingenico.Pclutilities;

    public class PclService : Service {
        public const string StateChanged = "com.ingenico.pclservice.intent.action.STATE_CHANGED";

        bool connected, readerOpen;

        public List<string> Bridges { get; } = new List<string> ();

        public override IBinder OnBind (Intent intent) {
            string file = Path.Combine (FilesDir, intent.GetStringExtra ("FILE_NAME"));
            string address = File.Exists (file) ? File.ReadAllText (file) : null;
            var terminal = PclUtilities.Paired.FirstOrDefault (c => c.Address == address);
            if (terminal != null) terminal.Link = this;
            connected = terminal != null;
            SendBroadcast (new Intent (StateChanged).PutExtra ("state", connected ? "CONNECTED" : "DISCONNECTED"));
            return new LocalBinder (this);
        }

        public class LocalBinder : IBinder {
            public LocalBinder (PclService service) { Service = service; }
            public PclService Service { get; }
        }

        public void AddDynamicBridge (int port, int value) => Bridges.Add (port.ToString ());

        public void AddDynamicBridgeLocal (int port, int value) => Bridges.Add ("local " + port);

        public bool ServerStatus (byte[] result) {
            result[0] = (byte) (connected ? 16 : 0);
            return true;
        }

        public bool BcrSetReaderMode (int mode, byte[] result) => connected;

        public bool OpenBarcode (byte[] result) {
            readerOpen = connected;
            result[0] = (byte) (connected ? 0 : 1);
            return connected;
        }

        public bool CloseBarcode (byte[] result) {
            readerOpen = false;
            result[0] = 0;
            SendBroadcast (new Intent ("com.ingenico.pclservice.action.BARCODE_CLOSED"));
            return true;
        }

        internal void Scanned (string code) {
            if (readerOpen)
                SendBroadcast (new Intent ("com.ingenico.pclservice.action.BARCODE_EVENT").PutExtra ("barcode", Encoding.UTF8.GetBytes (code)));
        }

        internal void LinkDropped () {
            connected = readerOpen = false;
            SendBroadcast (new Intent (StateChanged).PutExtra ("state", "DISCONNECTED"));
        }
    }
}
