/*
 * Turns broadcasts carrying a "state" extra into connection status updates on the shared
 * EAManagement, so listeners learn when the accessory connects or disconnects.
 */
using System;
using Android.Content;
using MelveDex.Domain;

namespace MelveDex.Plugin.Dalmero.iSMP.Droid {
    public class ConnectionStateReceiver : BroadcastReceiver {

        EAManagement eam;

        public ConnectionStateReceiver (EAManagement eam) {
            this.eam = eam;
        }

        public override void OnReceive (Context context, Intent intent) {
            string state = intent.GetStringExtra ("state");
            eam.Log (LoggingLevel.Normal, "OnReceive: State=" + state);
            // Only the exact, case-sensitive string CONNECTED counts as connected, and any other
            // value reports Disconnected.
            if(state.Equals("CONNECTED")){
                eam.UpdateConnectionStatusAndNotifyIfChanged(MelveDex.Domain.ExternalAccessoryManagement.ConnectionStatus.Connected);
			}else {
                eam.UpdateConnectionStatusAndNotifyIfChanged(MelveDex.Domain.ExternalAccessoryManagement.ConnectionStatus.Disconnected);
            }
        }
    }
}
