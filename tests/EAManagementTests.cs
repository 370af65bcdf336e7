using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Com.Ingenico.Pclservice;
using Com.Ingenico.Pclutilities;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.Dalmero.iSMP.Droid;
using MelveDex.Plugin.Dalmero.iSMP.Switch;
using Xunit;
using static MelveDex.Domain.ExternalAccessoryManagement.ConnectionStatus;

// The stand-ins keep shared state, so the tests stay in one class, which xunit runs one test at a time;
// each starts with no paired terminal and no pairing file.
public class EAManagementTests
{
	readonly PclUtilities.BluetoothCompanion terminal = new PclUtilities.BluetoothCompanion("iSMP", "54:E1:40:00:12:34");
	readonly List<ConnectionStatus> events = new List<ConnectionStatus>();

	/// <summary>
	/// Clears what an earlier test left, so an unpaired start finds no address.
	/// </summary>
	public EAManagementTests()
	{
		PclUtilities.Paired.Clear();
		File.Delete(Path.Combine(Application.Context.FilesDir, "pairing_addr.txt"));
	}

	async Task<EAManagement> Start(bool paired)
	{
		if (paired) PclUtilities.Paired.Add(terminal);
		var eam = new EAManagement("test");
		eam.ConnectionStatusChanged += (sender, status) => events.Add(status);
		await eam.InitAsync();
		return eam;
	}

	static void Broadcast(string state) =>
		Application.Context.SendBroadcast(new Intent(PclService.StateChanged).PutExtra("state", state));

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public async Task Start_ActivatesThePairedTerminalAndBindsTheService(bool paired)
	{
		var eam = await Start(paired);

		Assert.Equal(new[] { paired ? Connected : Disconnected }, events);
		if (paired)
			Assert.Equal(new[] { "443", "9999", "9034", "9046", "9039", "local 9599" }, terminal.Link.Bridges);
		await eam.TerminateAsync();
	}

	[Fact]
	public async Task StateBroadcasts_SetTheStatusAndRaiseOnlyChanges()
	{
		var eam = await Start(true);

		Broadcast("CONNECTED");
		Broadcast("CONNECTING");
		Broadcast("CONNECTING");
		Broadcast("CONNECTED");

		// CONNECTED repeats the start's Connected and raises nothing. The first CONNECTING counts
		// as Disconnected, the second raises nothing, and CONNECTED raises Connected.
		Assert.Equal(new[] { Connected, Disconnected, Connected }, events);
		await eam.TerminateAsync();
	}

	[Fact]
	public async Task ConnectionQuery_AsksTheServiceAndRaisesADifferentAnswer()
	{
		var eam = await Start(true);
		Broadcast("DISCONNECTED");

		Assert.Equal(Connected, await eam.GetConnectionStatusAsync());
		Assert.Equal(new[] { Connected, Disconnected, Connected }, events);

		terminal.DropLink();
		// DropLink's broadcast raises the fourth event, and the query then matches it and raises
		// nothing.
		Assert.Equal(Disconnected, await eam.GetConnectionStatusAsync());
		Assert.Equal(new[] { Connected, Disconnected, Connected, Disconnected }, events);
		await eam.TerminateAsync();
	}

	[Fact]
	public async Task BarcodeReader_PassesEachScanUntilPowerOff()
	{
		var eam = await Start(true);
		var reads = new List<string>();
		var reader = eam.GetBarcodeReaderService();
		reader.BarcodeRead += (code, type) => reads.Add(code + " " + type);

		reader.PowerOn();
		terminal.PressTrigger("4006381333931");
		terminal.PressTrigger("9780201379624");
		reader.PowerOff();
		// Sent straight to the receivers after PowerOff, so no scan reaches BarcodeRead once the
		// reader is off.
		Application.Context.SendBroadcast(new Intent("com.ingenico.pclservice.action.BARCODE_EVENT").PutExtra("barcode", new byte[] { 49 }));

		Assert.Equal(new[] { "4006381333931 Unknown", "9780201379624 Unknown" }, reads);
		await eam.TerminateAsync();
	}

	[Fact]
	public async Task BarcodeReader_Errors()
	{
		var eam = await Start(false);
		var reader = eam.GetBarcodeReaderService();

		var refused = Assert.Throws<BarcodeException>(reader.PowerOn);
		Assert.Equal(BarcodeException.BRErrorCode.BR_ERR_NO_READER, refused.ErrorCode);
		reader.PowerOff();

		var unbound = Assert.Throws<BarcodeException>(() => new PclServiceConnection(eam).OpenBarcode());
		Assert.Equal(BarcodeException.BRErrorCode.InvalidConnection, unbound.ErrorCode);
		await eam.TerminateAsync();
	}

	[Fact]
	public async Task GetEFT_IsBoundToTheManager()
	{
		var eam = await Start(true);

		Assert.Same(eam, Assert.IsAssignableFrom<EFTSwitch>(eam.GetEFT()).EAManagement);
		await eam.TerminateAsync();
	}

	[Fact]
	public async Task Terminate_TwiceIsSafeAndStopsEvents()
	{
		var eam = await Start(true);

		await eam.TerminateAsync();
		await eam.TerminateAsync();
		terminal.DropLink();
		Broadcast("CONNECTED");

		Assert.Equal(new[] { Connected }, events);
	}
}
