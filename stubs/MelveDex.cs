// Stand-in for the MelveDex app's contracts and core classes that the plug-in uses (the app does not run here).
using System;
using System.Threading.Tasks;

namespace MelveDex.Domain {
    public enum LoggingLevel { Trace, Verbose, Debug, Normal, Warning, Error }

    public interface IDAL { }

    public interface ISettingsService { }
}

namespace MelveDex.Domain.EFT {
    public interface IEFT { }
}

namespace MelveDex.Domain.ExternalAccessoryManagement {
    // Unknown: no state has been reported yet.
    public enum ConnectionStatus { Unknown, Connected, Disconnected }

    public interface IEAManagement {
        event EventHandler<ConnectionStatus> ConnectionStatusChanged;
        Task<ConnectionStatus> GetConnectionStatusAsync ();
    }

    public enum BarcodeType { Unknown }

    public enum ScanMode { Scanning }

    public delegate void BarcodeEventHandler (string code, BarcodeType type);

    public interface IBarcodeReaderService {
        bool IsHardwareBarcodeReader { get; }
        bool ManualScanning { get; }
        event BarcodeEventHandler BarcodeRead;
        bool OverrideScanEvent ();
        void SetMode (ScanMode mode);
        void PowerOn ();
        void PowerOff ();
    }

    public class BarcodeException : Exception {
        public enum BRErrorCode { GenericError, InvalidConnection, BR_ERR_NO_READER }

        public BarcodeException (BRErrorCode errorCode, string message) : base (message) { ErrorCode = errorCode; }

        public BRErrorCode ErrorCode { get; }
    }
}

namespace MelveDex.Core {
    public class DAL : Domain.IDAL { }

    public class SettingsService : Domain.ISettingsService {
        public SettingsService (string name) { }
    }
}
