// Stand-in for the Android SDK members that the plug-in calls (Android does not run here): contexts with
// broadcasts and bound services, in one process, with the app's context and its files folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.App;
using Android.OS;

namespace Java.Lang {
    public class Object { }
}

namespace Android.Widget {
    // Only the namespace is used (a using in PclServiceConnection).
    public class Toast { }
}

namespace Android.Runtime {
    public static class ResourceIdManager {
        // The plug-in's resource ids need no update from an app's: there is no app resource table here.
        public static void UpdateIdValues () { }
    }
}

namespace Android.OS {
    public interface IBinder { }
}

namespace Android.App {
    public class Application : Context {
        public static Context Context { get; } = new Application ();
    }

    public abstract class Service : Context {
        public abstract IBinder OnBind (Intent intent);
    }
}

namespace Android.Content {
    [Flags]
    public enum Bind { AutoCreate = 1 }

    public class ComponentName { }

    public interface IServiceConnection {
        void OnServiceConnected (ComponentName name, IBinder service);
        void OnServiceDisconnected (ComponentName name);
    }

    public abstract class BroadcastReceiver {
        public abstract void OnReceive (Context context, Intent intent);
    }

    public class IntentFilter {
        internal readonly List<string> Actions = new List<string> ();
        public IntentFilter (string action) { AddAction (action); }
        public void AddAction (string action) { Actions.Add (action); }
    }

    public class Intent {
        readonly Dictionary<string, object> extras = new Dictionary<string, object> ();
        public Intent (string action) { Action = action; }
        public Intent (Context context, Type type) { Component = type; }
        public string Action { get; }
        internal Type Component { get; }
        public Intent PutExtra (string name, string value) { extras[name] = value; return this; }
        public Intent PutExtra (string name, byte[] value) { extras[name] = value; return this; }
        public string GetStringExtra (string name) => extras.GetValueOrDefault (name) as string;
        public byte[] GetByteArrayExtra (string name) => extras.GetValueOrDefault (name) as byte[];
        public int GetIntExtra (string name, int defaultValue) => extras.GetValueOrDefault (name) is int value ? value : defaultValue;
    }

    // Every context belongs to the one app: receivers and bound services are shared by all of them.
    public class Context {
        static readonly List<(BroadcastReceiver receiver, IntentFilter filter, Context context)> receivers = new List<(BroadcastReceiver, IntentFilter, Context)> ();
        static readonly HashSet<IServiceConnection> bound = new HashSet<IServiceConnection> ();

        public string PackageName => "com.melvedex.app";
        public string FilesDir => Directory.CreateDirectory (Path.Combine (Path.GetTempPath (), PackageName, "files")).FullName;

        public void RegisterReceiver (BroadcastReceiver receiver, IntentFilter filter) {
            lock (receivers) receivers.Add ((receiver, filter, this));
        }

        public void UnregisterReceiver (BroadcastReceiver receiver) {
            lock (receivers)
                if (receivers.RemoveAll (r => r.receiver == receiver) == 0)
                    throw new ArgumentException ("Receiver not registered: " + receiver);
        }

        /// <summary>
        /// Receivers run synchronously on the caller's thread before this returns; Android queues
        /// broadcasts and calls receivers later on the main thread.
        /// </summary>
        public void SendBroadcast (Intent intent) {
            List<(BroadcastReceiver receiver, IntentFilter filter, Context context)> targets;
            lock (receivers) targets = receivers.Where (r => r.filter.Actions.Contains (intent.Action)).ToList ();
            foreach (var target in targets)
                target.receiver.OnReceive (target.context, intent);
        }

        /// <summary>
        /// Creates a new service for every bind, ignores the flags, and calls OnServiceConnected
        /// before returning; Android reuses one running service and reports the connection later on
        /// the main thread.
        /// </summary>
        public bool BindService (Intent service, IServiceConnection connection, Bind flags) {
            var instance = (Service) Activator.CreateInstance (service.Component);
            IBinder binder = instance.OnBind (service);
            if (binder == null) return false;
            lock (bound) bound.Add (connection);
            connection.OnServiceConnected (new ComponentName (), binder);
            return true;
        }

        public void UnbindService (IServiceConnection connection) {
            lock (bound)
                if (!bound.Remove (connection))
                    throw new ArgumentException ("Service not registered: " + connection);
        }
    }
}
