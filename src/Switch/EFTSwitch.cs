using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.Dalmero.iSMP.Switch
{
	/// <summary>
	/// The plug-in's shared EFT base, bound to the IEAManagement that it serves.
	/// </summary>
	public class EFTSwitch
	{
		public EFTSwitch(IEAManagement eaManagement)
		{
			EAManagement = eaManagement;
		}

		public IEAManagement EAManagement { get; }
	}
}
