/*
 * Base for the plug-in's accessory manager. It keeps the connection status in a protected field
 * that subclasses update, and lets them raise ConnectionStatusChanged through
 * OnConnectionStatusChanged. It writes log lines to the console. Subclasses supply the EFT and the
 * barcode reader.
 */
using System;
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.Dalmero.iSMP.Switch
{
	/// <summary>
	/// The plug-in's shared base: the connection status, its change event and the log.
	/// </summary>
	public abstract class EAManagementSwitch
	{
		/// <summary>
		/// Stays Unknown until a subclass stores a reported state.
		/// </summary>
		protected ConnectionStatus connectionStatus = ConnectionStatus.Unknown;

		public event EventHandler<ConnectionStatus> ConnectionStatusChanged;

		protected EAManagementSwitch(IDAL dal, ISettingsService settingsService) {}

		public virtual Task InitAsync() => Task.CompletedTask;

		public virtual Task TerminateAsync() => Task.CompletedTask;

		public abstract IEFT GetEFT();

		public abstract IBarcodeReaderService GetBarcodeReaderService();

		/// <summary>
		/// Raises whatever it is given, with this as sender; any comparison with the current status
		/// is left to the caller.
		/// </summary>
		protected void OnConnectionStatusChanged(ConnectionStatus status)
		{
			ConnectionStatusChanged?.Invoke(this, status);
		}

		public void Log(LoggingLevel level, string message)
		{
			Console.WriteLine($"[{level}] {message}");
		}
	}
}
