// Does the MelveDex app's part: starts the plug-in, reads barcodes through it and stops it.
// Usage: Host [--terminal NAME ADDRESS] [BARCODE...]
using System;
using Com.Ingenico.Pclutilities;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.Dalmero.iSMP.Droid;

PclUtilities.BluetoothCompanion terminal = null;
// The terminal option counts only as the first three arguments; they are cut off so that every
// argument left is a barcode.
if (args.Length >= 3 && args[0] == "--terminal")
{
	terminal = new PclUtilities.BluetoothCompanion(args[1], args[2]);
	PclUtilities.Paired.Add(terminal);
	args = args[3..];
}

var eam = new EAManagement("host");
eam.ConnectionStatusChanged += (sender, status) => Console.WriteLine($"App: connection status changed to {status}");
await eam.InitAsync();
Console.WriteLine($"App: connection status is {await eam.GetConnectionStatusAsync()}");
// Link stays null without the option, or when binding did not match the terminal's address.
if (terminal?.Link != null)
	Console.WriteLine($"Terminal: bridges {string.Join(", ", terminal.Link.Bridges)}");
Console.WriteLine($"App: EFT {eam.GetEFT().GetType().Name}");

IBarcodeReaderService reader = eam.GetBarcodeReaderService();
reader.BarcodeRead += (code, type) => Console.WriteLine($"App: BarcodeRead {code} ({type})");
try
{
	reader.PowerOn();
	// Without a terminal nothing is scanned and no BarcodeRead appears.
	foreach (string code in args)
		terminal?.PressTrigger(code);
}
catch (BarcodeException e)
{
	Console.WriteLine($"App: barcode reader error {e.ErrorCode}: {e.Message}");
}
// Runs even after a refused PowerOn; the tests expect it not to throw then.
reader.PowerOff();

await eam.TerminateAsync();
Console.WriteLine("App: terminated");
