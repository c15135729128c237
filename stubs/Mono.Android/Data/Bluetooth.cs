// Stand-in for Mono.Android (Xamarin.Android): Android.Bluetooth (adapter, devices, RFCOMM sockets), with RFCOMM
// replaced by TCP on 127.0.0.1:PhoneOptions.BluetoothPort; and the phone's PhoneStandIn.BluetoothRadio switch.
// Written from this project's callers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Java.Util;
using PhoneStandIn;

namespace Android.Bluetooth
{
    public enum Bond
    {
        Bonding = 11,
        Bonded = 12
    }

    public enum ScanMode
    {
        None = 20,
        Connectable = 21,
        ConnectableDiscoverable = 23
    }

    public enum ServiceClass
    {
        Telephony = 4194304
    }

    public enum State
    {
        Off = 10,
        TurningOn = 11,
        On = 12,
        TurningOff = 13
    }

    /// <summary>
    /// The phone's one adapter; it starts switched on. State changes are broadcast in order on a background chain,
    /// as Android does after Enable/Disable return.
    /// </summary>
    public sealed class BluetoothAdapter : Java.Lang.Object
    {
        public const string ActionDiscoveryFinished = "android.bluetooth.adapter.action.DISCOVERY_FINISHED";
        public const string ActionDiscoveryStarted = "android.bluetooth.adapter.action.DISCOVERY_STARTED";
        public const string ActionRequestDiscoverable = "android.bluetooth.adapter.action.REQUEST_DISCOVERABLE";
        public const string ActionScanModeChanged = "android.bluetooth.adapter.action.SCAN_MODE_CHANGED";
        public const string ActionStateChanged = "android.bluetooth.adapter.action.STATE_CHANGED";
        public const string ExtraDiscoverableDuration = "android.bluetooth.adapter.extra.DISCOVERABLE_DURATION";
        public const string ExtraState = "android.bluetooth.adapter.extra.STATE";

        private static readonly TimeSpan Transition = TimeSpan.FromMilliseconds(100);
        private static readonly TimeSpan DiscoveryLength = TimeSpan.FromSeconds(12);
        private static readonly object SyncRoot = new object();
        private static BluetoothAdapter _adapter;

        private readonly object _lock = new object();
        private readonly List<IDisposable> _liveSockets = new List<IDisposable>();
        private Task _chain = Task.CompletedTask;
        private State _state = State.On;
        private bool _discoverable;
        private int _discoverableRequest;
        private bool _discovering;

        private BluetoothAdapter()
        {
        }

        /// <summary>Null when the phone has no Bluetooth adapter (PhoneOptions.HasBluetoothAdapter).</summary>
        public static BluetoothAdapter DefaultAdapter
        {
            get
            {
                if (Device.Options == null || !Device.Options.HasBluetoothAdapter)
                {
                    return null;
                }

                lock (SyncRoot)
                {
                    return _adapter ?? (_adapter = new BluetoothAdapter());
                }
            }
        }

        public string Name => "Phone";

        /// <summary>Where clients reach the adapter: "127.0.0.1:port".</summary>
        public string Address => "127.0.0.1:" + Device.Options.BluetoothPort;

        public bool IsEnabled
        {
            get
            {
                lock (_lock)
                {
                    return _state == State.On;
                }
            }
        }

        public bool IsDiscovering
        {
            get
            {
                lock (_lock)
                {
                    return _discovering;
                }
            }
        }

        public ScanMode ScanMode
        {
            get
            {
                lock (_lock)
                {
                    return _state != State.On ? ScanMode.None : _discoverable ? ScanMode.ConnectableDiscoverable : ScanMode.Connectable;
                }
            }
        }

        public bool Enable()
        {
            return Switch(State.TurningOn, State.On);
        }

        /// <summary>Turns the adapter off; live sockets and listeners are closed on the way.</summary>
        public bool Disable()
        {
            return Switch(State.TurningOff, State.Off);
        }

        /// <summary>An inquiry of about 12 s; no other device answers on the loopback.</summary>
        public bool StartDiscovery()
        {
            lock (_lock)
            {
                if (_state != State.On)
                {
                    return false;
                }

                _discovering = true;
            }

            Later(() => Device.SendBroadcast(new Intent(ActionDiscoveryStarted)));
            Task.Delay(DiscoveryLength).ContinueWith(_ => CancelDiscovery());
            return true;
        }

        public bool CancelDiscovery()
        {
            lock (_lock)
            {
                if (_state != State.On || !_discovering)
                {
                    return _state == State.On;
                }

                _discovering = false;
            }

            Later(() => Device.SendBroadcast(new Intent(ActionDiscoveryFinished)));
            return true;
        }

        /// <summary>A listener on 127.0.0.1:BluetoothPort; throws Java.IO.IOException when the adapter is off or the port is taken.</summary>
        public BluetoothServerSocket ListenUsingRfcommWithServiceRecord(string name, UUID uuid)
        {
            if (!IsEnabled)
            {
                throw new Java.IO.IOException("Bluetooth is off");
            }

            try
            {
                return new BluetoothServerSocket(this, Device.Options.BluetoothPort);
            }
            catch (SocketException e)
            {
                throw new Java.IO.IOException("Error: " + e.Message);
            }
        }

        /// <summary>The user accepted a discoverable request: discoverable for the given seconds (0 = until turned off).</summary>
        internal void MakeDiscoverable(int seconds)
        {
            Enable();
            int request;
            lock (_lock)
            {
                request = ++_discoverableRequest;
            }

            Later(() =>
            {
                lock (_lock)
                {
                    if (request != _discoverableRequest || _state != State.On)
                    {
                        return;
                    }

                    _discoverable = true;
                }

                Device.SendBroadcast(new Intent(ActionScanModeChanged));
                if (seconds > 0)
                {
                    WhenClockPasses(Device.ElapsedRealtime + Math.Min(seconds, 3600) * 1000L).ContinueWith(_ => Later(() =>
                    {
                        lock (_lock)
                        {
                            if (request != _discoverableRequest || !_discoverable)
                            {
                                return;
                            }

                            _discoverable = false;
                        }

                        Device.SendBroadcast(new Intent(ActionScanModeChanged));
                    }));
                }
            });
        }

        internal void Track(IDisposable socket, bool live)
        {
            lock (_lock)
            {
                if (live)
                {
                    _liveSockets.Add(socket);
                }
                else
                {
                    _liveSockets.Remove(socket);
                }
            }
        }

        /// <summary>
        /// Moves to the target state through the transition state, broadcasting both and then the scan mode;
        /// turning off ends discoverability and discovery and closes the live sockets.
        /// </summary>
        private bool Switch(State transition, State target)
        {
            lock (_lock)
            {
                if (_state == target || _state == transition)
                {
                    return true;
                }

                _state = transition;
                _discoverable = false;
                _discovering = false;
            }

            Later(() =>
            {
                SendState(transition);
                if (target == State.Off)
                {
                    List<IDisposable> sockets;
                    lock (_lock)
                    {
                        sockets = new List<IDisposable>(_liveSockets);
                    }

                    sockets.ForEach(s => s.Dispose());
                }

                Thread.Sleep(Transition);
                lock (_lock)
                {
                    _state = target;
                }

                SendState(target);
                Device.SendBroadcast(new Intent(ActionScanModeChanged));
            });
            return true;
        }

        private static void SendState(State state)
        {
            Device.SendBroadcast(new Intent(ActionStateChanged).PutExtra(ExtraState, (int)state));
        }

        /// <summary>Completes once the phone's clock (SystemClock, moved on by the console's clock command) reaches the time.</summary>
        private static async Task WhenClockPasses(long elapsedRealtime)
        {
            while (Device.ElapsedRealtime < elapsedRealtime)
            {
                await Task.Delay(250);
            }
        }

        /// <summary>Runs the action after the ones queued before it, on a pool thread.</summary>
        private void Later(Action action)
        {
            lock (_lock)
            {
                _chain = _chain.ContinueWith(_ =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        Device.WriteLogcat('E', "BluetoothAdapter", e.ToString());
                    }
                }, TaskScheduler.Default);
            }
        }
    }

    public sealed class BluetoothClass : Java.Lang.Object
    {
        private readonly int _services;

        internal BluetoothClass(int services)
        {
            _services = services;
        }

        public bool HasService(ServiceClass service)
        {
            return (_services & (int)service) != 0;
        }
    }

    public sealed class BluetoothDevice : Java.Lang.Object
    {
        public const string ActionBondStateChanged = "android.bluetooth.device.action.BOND_STATE_CHANGED";
        public const string ActionFound = "android.bluetooth.device.action.FOUND";
        public const string ExtraBondState = "android.bluetooth.device.extra.BOND_STATE";
        public const string ExtraDevice = "android.bluetooth.device.extra.DEVICE";
        public const string ExtraPreviousBondState = "android.bluetooth.device.extra.PREVIOUS_BOND_STATE";

        internal BluetoothDevice(string name, string address, BluetoothClass bluetoothClass, Bond bondState)
        {
            Name = name;
            Address = address;
            BluetoothClass = bluetoothClass;
            BondState = bondState;
        }

        public string Name { get; }

        public string Address { get; }

        public BluetoothClass BluetoothClass { get; }

        public Bond BondState { get; }

        public BluetoothSocket CreateRfcommSocketToServiceRecord(UUID uuid)
        {
            throw new NotSupportedException("BluetoothDevice.CreateRfcommSocketToServiceRecord");
        }
    }

    /// <summary>A TCP listener standing in for an RFCOMM service record; it listens from creation until Close.</summary>
    public sealed class BluetoothServerSocket : Java.Lang.Object
    {
        private readonly BluetoothAdapter _adapter;
        private readonly TcpListener _listener;
        private volatile bool _closed;

        internal BluetoothServerSocket(BluetoothAdapter adapter, int port)
        {
            _adapter = adapter;
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start(1);
            _adapter.Track(this, true);
        }

        /// <summary>Blocks until a client connects; throws Java.IO.IOException once the socket is closed.</summary>
        public BluetoothSocket Accept()
        {
            TcpClient client;
            try
            {
                client = _listener.AcceptTcpClient();
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
            {
                throw new Java.IO.IOException("bt socket closed, read return: -1");
            }

            if (_closed)
            {
                client.Dispose();
                throw new Java.IO.IOException("bt socket closed, read return: -1");
            }

            return new BluetoothSocket(_adapter, client);
        }

        public void Close()
        {
            _closed = true;
            _listener.Stop();
            _adapter.Track(this, false);
        }

        public override void Dispose()
        {
            Close();
            base.Dispose();
        }
    }

    /// <summary>
    /// A connected client over the connection's NetworkStream. As on Android, the input stream's ReadAsync is a blocking
    /// read run on a pool thread, so it never completes on the caller's thread even when data is already waiting.
    /// </summary>
    public sealed class BluetoothSocket : Java.Lang.Object
    {
        private readonly BluetoothAdapter _adapter;
        private readonly TcpClient _client;
        private readonly NetworkStream _stream;
        private readonly Stream _input;

        internal BluetoothSocket(BluetoothAdapter adapter, TcpClient client)
        {
            _adapter = adapter;
            _client = client;
            _stream = client.GetStream();
            _input = new PoolReadStream(_stream);
            var remote = (IPEndPoint)client.Client.RemoteEndPoint;
            RemoteDevice = new BluetoothDevice(BluetoothRadio.RemoteDeviceName, "127.0.0.1:" + remote.Port, new BluetoothClass(0), Bond.Bonded);
            _adapter.Track(this, true);
        }

        public BluetoothDevice RemoteDevice { get; }

        public Stream InputStream => _input;

        public Stream OutputStream => _stream;

        public Task ConnectAsync()
        {
            throw new NotSupportedException("BluetoothSocket.ConnectAsync");
        }

        public void Close()
        {
            _client.Dispose();
            _adapter.Track(this, false);
        }

        public override void Dispose()
        {
            Close();
            base.Dispose();
        }

        private sealed class PoolReadStream : Stream
        {
            private readonly Stream _inner;

            public PoolReadStream(Stream inner)
            {
                _inner = inner;
            }

            public override bool CanRead => _inner.CanRead;

            public override bool CanSeek => false;

            public override bool CanWrite => false;

            public override long Length => throw new NotSupportedException();

            public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

            public override int Read(byte[] buffer, int offset, int count) => _inner.Read(buffer, offset, count);

            public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
            {
                cancellationToken.ThrowIfCancellationRequested();
                return Task.Run(() => _inner.Read(buffer, offset, count));
            }

            public override void Flush()
            {
            }

            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

            public override void SetLength(long value) => throw new NotSupportedException();

            public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        }
    }
}

namespace PhoneStandIn
{
    /// <summary>The user's Bluetooth switch and the answer to the app's "make discoverable" request.</summary>
    public static class BluetoothRadio
    {
        /// <summary>Name of the device that connects to the phone (the desktop client).</summary>
        public const string RemoteDeviceName = "Desktop";

        public static void SetEnabled(bool enabled)
        {
            var adapter = Adapter;
            if (enabled)
            {
                adapter.Enable();
            }
            else
            {
                adapter.Disable();
            }
        }

        /// <summary>Discoverable (ScanMode 23) for the given seconds, with ACTION_SCAN_MODE_CHANGED at start and end; turns Bluetooth on first if needed.</summary>
        public static void MakeDiscoverable(int seconds)
        {
            Adapter.MakeDiscoverable(seconds);
        }

        private static Android.Bluetooth.BluetoothAdapter Adapter =>
            Android.Bluetooth.BluetoothAdapter.DefaultAdapter ?? throw new InvalidOperationException("The phone has no Bluetooth adapter.");
    }
}
