// Part of the Mono.Android stand-in: services and broadcasts (not an Android API). Both are delivered on the main looper.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;

namespace PhoneStandIn
{
    /// <summary>Started services: each is created once (OnCreate), then gets OnStartCommand for every start.</summary>
    internal static class Services
    {
        private static readonly Dictionary<Type, Service> Running = new Dictionary<Type, Service>();
        private static int _lastStartId;

        public static ComponentName Start(Intent intent)
        {
            var type = intent.Component?.ComponentType;
            if (type == null)
            {
                throw new Java.Lang.IllegalArgumentException("Service Intent must be explicit: " + intent);
            }

            if (Device.Manifest.FindComponent(type)?.Kind != "service")
            {
                return null;
            }

            var copy = new Intent(intent);
            Device.RunOnMain(() =>
            {
                if (!Running.TryGetValue(type, out var service))
                {
                    service = (Service)Activator.CreateInstance(type);
                    Running[type] = service;
                    service.OnCreate();
                }

                service.OnStartCommand(copy, 0, ++_lastStartId);
            });
            return intent.Component;
        }

        public static void TaskRemoved(Intent rootIntent)
        {
            foreach (var service in Running.Values.ToList())
            {
                service.OnTaskRemoved(rootIntent);
            }
        }
    }

    /// <summary>Registered receivers and the manifest's receivers.</summary>
    internal static class Broadcasts
    {
        private static readonly List<KeyValuePair<BroadcastReceiver, IntentFilter>> Registered = new List<KeyValuePair<BroadcastReceiver, IntentFilter>>();

        public static void Register(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (Registered)
            {
                Registered.Add(new KeyValuePair<BroadcastReceiver, IntentFilter>(receiver, filter));
            }
        }

        public static void Unregister(BroadcastReceiver receiver)
        {
            lock (Registered)
            {
                if (Registered.RemoveAll(r => r.Key == receiver) == 0)
                {
                    throw new Java.Lang.IllegalArgumentException("Receiver not registered: " + receiver);
                }
            }
        }

        /// <summary>
        /// Delivers to the explicit receiver, or to every registered receiver with the action and every manifest receiver
        /// whose intent filter matches; each sees the result code.
        /// </summary>
        public static void Send(Intent intent, int resultCode)
        {
            var copy = new Intent(intent);
            Device.RunOnMain(() =>
            {
                var type = copy.Component?.ComponentType;
                var receivers = new List<BroadcastReceiver>();
                if (type == null)
                {
                    lock (Registered)
                    {
                        receivers.AddRange(Registered.Where(r => r.Value.Actions.Contains(copy.Action)).Select(r => r.Key).Distinct());
                    }
                }

                receivers.AddRange(Device.Manifest.Components
                    .Where(c => c.Kind == "receiver" && c.Type != null && (type != null ? c.Type == type : c.Filters.Any(f => f.Matches(copy))))
                    .Select(c => (BroadcastReceiver)Activator.CreateInstance(c.Type)));
                foreach (var receiver in receivers)
                {
                    receiver.ResultCode = (Result)resultCode;
                    receiver.OnReceive(Application.Context, copy);
                }
            });
        }
    }
}
