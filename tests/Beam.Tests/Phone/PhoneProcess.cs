using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Beam.Tests.Phone
{
    /// <summary>
    /// The phone (stubs/Phone) started as a child process, driven as its user drives it: console
    /// commands in, printed screens out. Each instance has its own data folder and Bluetooth port.
    /// </summary>
    public sealed class PhoneProcess : IDisposable
    {
        private static readonly HashSet<int> GivenPorts = new HashSet<int>();
        private readonly Process _process;
        private readonly StringBuilder _output = new StringBuilder();
        private readonly StringBuilder _block = new StringBuilder();
        private string _screen = string.Empty;

        private PhoneProcess(string dataFolder, int port, IDictionary<string, string> environment)
        {
            DataFolder = dataFolder;
            Port = port;
            var start = new ProcessStartInfo("dotnet", "Phone.dll")
            {
                WorkingDirectory = AppContext.BaseDirectory,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            start.Environment["PHONE_DATA"] = dataFolder;
            start.Environment["PHONE_BLUETOOTH_PORT"] = port.ToString();
            start.Environment["PHONE_NUMBER"] = OwnNumber;
            foreach (var pair in environment ?? new Dictionary<string, string>())
            {
                start.Environment[pair.Key] = pair.Value;
            }

            _process = Process.Start(start);
            _process.OutputDataReceived += (sender, e) => OnLine(e.Data);
            _process.BeginOutputReadLine();
        }

        public const string OwnNumber = "+15550100";

        public string DataFolder { get; }

        public int Port { get; }

        /// <summary>The screen as last printed by the phone.</summary>
        public string Screen
        {
            get { lock (_output) { return _screen; } }
        }

        /// <summary>Everything the phone printed so far.</summary>
        public string Output
        {
            get { lock (_output) { return _output.ToString(); } }
        }

        /// <summary>Starts a phone on a new data folder, or on the given one to model a second launch.</summary>
        public static PhoneProcess Start(string dataFolder = null, IDictionary<string, string> environment = null)
        {
            dataFolder ??= Path.Combine(Path.GetTempPath(), "beam-phone-" + Guid.NewGuid().ToString("N"));
            return new PhoneProcess(dataFolder, FreePort(), environment);
        }

        /// <summary>Starts a phone and walks a new user to the startup screen with every permission allowed.</summary>
        public static PhoneProcess StartAtStartupScreen(IDictionary<string, string> environment = null)
        {
            var phone = Start(environment: environment);
            phone.AcceptPolicy();
            phone.WaitFor("Dialog (permission)");
            phone.Send("allow");
            phone.WaitFor("Screen: StartupView", s => !s.Contains("Dialog"));
            return phone;
        }

        /// <summary>Allows the first permission dialog and accepts the privacy policy, as a new user does.</summary>
        public void AcceptPolicy()
        {
            WaitFor("Dialog (permission)");
            Send("allow");
            WaitFor("Screen: PrivacyPolicyView");
            Send("tap Accept");
        }

        /// <summary>Types a console command into the phone.</summary>
        public void Send(string command)
        {
            _process.StandardInput.WriteLine(command);
            _process.StandardInput.Flush();
        }

        /// <summary>Waits until the current screen holds the text (and passes the check), and returns it.</summary>
        public string WaitFor(string text, Func<string, bool> check = null, int seconds = 30)
        {
            string screen = null;
            WaitUntil(() => (screen = Screen).Contains(text) && (check == null || check(screen)), seconds,
                () => "The phone did not show '" + text + "'. Its output:\n" + Output);
            return screen;
        }

        /// <summary>Waits until the phone's whole output holds the text.</summary>
        public void WaitForOutput(string text)
        {
            WaitUntil(() => Output.Contains(text), 30, () => "The phone did not print '" + text + "'. Its output:\n" + Output);
        }

        /// <summary>Waits until the condition comes true; the failure text says what did not happen.</summary>
        public static void WaitUntil(Func<bool> condition, int seconds = 20, Func<string> failure = null)
        {
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.UtcNow > deadline)
                {
                    throw new TimeoutException(failure?.Invoke() ?? "The condition did not come true in " + seconds + " s.");
                }

                Thread.Sleep(100);
            }
        }

        /// <summary>Reads a file of the phone's data folder, or "" when it is not there.</summary>
        public string ReadData(string name)
        {
            var path = Path.Combine(DataFolder, name);
            if (!File.Exists(path))
            {
                return string.Empty;
            }

            using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            return new StreamReader(stream).ReadToEnd();
        }

        public void Dispose()
        {
            try
            {
                Send("quit");
                if (!_process.WaitForExit(5000))
                {
                    _process.Kill(true);
                }
            }
            catch (Exception)
            {
                // Already gone.
            }

            _process.Dispose();
        }

        private void OnLine(string line)
        {
            if (line == null)
            {
                return;
            }

            lock (_output)
            {
                _output.AppendLine(line);
                if (line == "----")
                {
                    _block.Clear();
                    return;
                }

                _block.AppendLine(line);
                if (_block[0] == 'S' && _block.ToString().StartsWith("Screen:", StringComparison.Ordinal))
                {
                    _screen = _block.ToString();
                }
            }
        }

        /// <summary>
        /// A port that is free now, below the range the system gives to outgoing connections (so no client's
        /// socket takes it before the phone listens), and never given to another phone of this test run.
        /// </summary>
        internal static int FreePort()
        {
            lock (GivenPorts)
            {
                while (true)
                {
                    var port = Random.Shared.Next(20000, 32000);
                    if (!GivenPorts.Add(port))
                    {
                        continue;
                    }

                    try
                    {
                        var listener = new TcpListener(IPAddress.Loopback, port);
                        listener.Start();
                        listener.Stop();
                        return port;
                    }
                    catch (SocketException)
                    {
                        // Taken by another program; try another.
                    }
                }
            }
        }
    }
}
