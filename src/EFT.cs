/*
 * Exposes the shared EFTSwitch behaviour as IEFT, passing accessory management straight to the
 * base.
 */
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Domain.EFT;

namespace MelveDex.Plugin.Dalmero.iSMP.Droid {
    class EFT : Switch.EFTSwitch, IEFT {
        public EFT (IEAManagement eaManagement) : base (eaManagement) {
		}

    }
}
