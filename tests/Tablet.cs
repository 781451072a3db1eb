using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using normeRio.Forms;
using normeRio.Forms.Droid;
using StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace normeRio.Tests
{
    // The plusDisplay server's part: serves Pages on 127.0.0.1 at a free port, and answers nothing while Silent.
    sealed class PageServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        public readonly ConcurrentDictionary<string, string> Pages = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// Volatile because tests set it while the serving thread reads it.
        /// </summary>
        public volatile bool Silent;
        /// <summary>
        /// Incremented with Interlocked for every request, including ones left unanswered while
        /// Silent.
        /// </summary>
        public int Requests;
        public readonly int Port;

        public PageServer()
        {
            // Binding port 0 lets the OS pick a free port, which is then released and given to the
            // HttpListener.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public string Url(string path) => $"http://127.0.0.1:{Port}{path}";

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                // The loop ends when GetContext fails with HttpListenerException, as it does once
                // the listener stops.
                try { context = listener.GetContext(); } catch (HttpListenerException) { return; }
                Interlocked.Increment(ref Requests);
                // The context is neither written nor closed, so the client gets no answer at all.
                if (Silent)
                    continue;
                // An unknown path gets 404 with an empty body, because html stays null and becomes
                // "".
                if (!Pages.TryGetValue(context.Request.Url.AbsolutePath, out var html))
                    context.Response.StatusCode = 404;
                var body = Encoding.UTF8.GetBytes(html ?? "");
                context.Response.ContentType = "text/html; charset=utf-8";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        public void Dispose() => listener.Close();
    }

    /// <summary>
    /// Locks on itself so that device-thread writes and test-thread reads of the text do not
    /// interleave.
    /// </summary>
    sealed class Screen : StringWriter
    {
        public override void WriteLine(string value)
        {
            lock (this) base.WriteLine(value);
        }

        public string Text { get { lock (this) return ToString(); } }
    }

    // plusDisplay started from MainActivity on the stand-in device, as the example starts it, with its stored settings.
    sealed class Tablet : IDisposable
    {
        readonly BlockingCollection<string> commands = new BlockingCollection<string>();
        readonly Screen screen = new Screen();
        readonly Thread device;
        /// <summary>
        /// Set on the device thread. WaitFor stops early when it is set, and Dispose rethrows it.
        /// </summary>
        Exception failure;

        public Tablet(string properties, params string[] flags)
        {
            device = new Thread(() =>
            {
                // The properties path comes first and the flags after it, the same argument order
                // Program passes. The device reads commands as they are added and blocks while
                // none are queued.
                try { AndroidDevice.Run(typeof(MainActivity), flags.Prepend(properties).ToArray(), commands.GetConsumingEnumerable(), screen); }
                catch (Exception e) { failure = e; }
            });
            device.Start();
        }

        public static string Store(int port, int id = 1, string password = "", int orientation = 0)
        {
            // Settings are serialized twice: the file holds one JSON object whose "settings" value
            // is the Configuration as a JSON string. The 1 s interval keeps the tests fast.
            var path = Path.GetTempFileName();
            var settings = new Configuration { ServerIP = "127.0.0.1", ServerPort = port, ServerIDuloha = id, ServerInterval = 1, ServerDelayErr = 3, SettingsPassword = password, Orientation = orientation };
            File.WriteAllText(path, JsonConvert.SerializeObject(new { settings = JsonConvert.SerializeObject(settings) }));
            return path;
        }

        public string Text => screen.Text;

        public void Send(params string[] lines)
        {
            foreach (var line in lines)
                commands.Add(line);
        }

        // Waits until the screen shows text after position from, and gives the position after it.
        public int WaitFor(string text, int from = 0)
        {
            // Checks every 50 ms for up to 10 s, and gives up at once if the device thread has
            // failed.
            for (var end = DateTime.Now.AddSeconds(10); DateTime.Now < end && failure == null; Thread.Sleep(50))
            {
                var at = Text.IndexOf(text, from, StringComparison.Ordinal);
                if (at >= 0)
                    return at + text.Length;
            }
            throw new Xunit.Sdk.XunitException($"'{text}' not shown; {failure}\nscreen:\n{Text}");
        }

        public void Dispose()
        {
            // "quit" ends the device loop. Join waits for it, and a stored failure is rethrown so
            // a crash fails the test even after its waits passed.
            commands.Add("quit");
            device.Join();
            if (failure != null)
                throw failure;
        }
    }
}
