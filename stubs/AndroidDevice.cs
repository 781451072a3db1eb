// Stand-in for an Android device running Xamarin.Forms: it launches an activity as Android does, runs one UI thread
// with a loop (timers, awaits), keeps the app's properties in a file, takes the user's input as commands on standard
// input and prints what the screen shows whenever it changes. It draws nothing and is no emulator.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Activity = Android.App.Activity;
using Keycode = Android.Views.Keycode;
using KeyEvent = Android.Views.KeyEvent;
using Android.Views.InputMethods;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace StandIn
{
    /// <summary>
    /// Runs an activity on the thread that calls Run. It creates the activity, sends the app its
    /// start, then loops over one queue that is fed by posted continuations and by the commands a
    /// background thread reads; due timers run when the queue is idle. Pages that open or close are
    /// printed with their labels, entries, buttons and web views. The state is static and set
    /// afresh by each Run.
    /// </summary>
    public static class AndroidDevice
    {
        class Timer
        {
            public DateTime Due;
            public TimeSpan Interval;
            public Func<bool> Callback;
        }

        class UiThread : SynchronizationContext
        {
            readonly BlockingCollection<Action> queue;

            public UiThread(BlockingCollection<Action> queue) => this.queue = queue;

            public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));
        }

        class ModalNavigation : INavigation
        {
            public Task PushModalAsync(Page page)
            {
                shown?.SendDisappearing();
                modals.Push(page);
                Appear(page);
                return Task.CompletedTask;
            }

            public Task<Page> PopModalAsync()
            {
                var page = modals.Pop();
                shown = null;
                page.SendDisappearing();
                if (shown == null)
                    Appear(modals.Count > 0 ? modals.Peek() : app.MainPage);
                return Task.FromResult(page);
            }
        }

        static BlockingCollection<Action> queue;
        static List<Timer> timers;
        static TextWriter screen;
        static string propertiesPath;
        static bool running, keyboardShown;
        static Activity activity;
        static Application app;
        static readonly Stack<Page> modals = new Stack<Page>();
        static Page shown;

        internal static TargetIdiom Idiom { get; private set; }
        internal static VisualElement Focused { get; private set; }
        internal static INavigation Navigation { get; } = new ModalNavigation();
        internal static InputMethodManager InputMethodManager { get; } = new InputMethodManager();

        public static void Run(Type activityType, string[] args) => Run(activityType, args, Lines(Console.In), Console.Out);

        // Arguments: [properties file, default properties.json] [--tv]. Commands: back, key NAME, type NAME TEXT, enter,
        // hide, click NAME, open URL, quit; the device ends at the end of the commands, or when back is not handled.
        public static void Run(Type activityType, string[] args, IEnumerable<string> commands, TextWriter output)
        {
            screen = output;
            queue = new BlockingCollection<Action>();
            timers = new List<Timer>();
            modals.Clear();
            shown = null;
            app = null;
            Focused = null;
            keyboardShown = false;
            Idiom = args.Contains("--tv") ? TargetIdiom.TV : TargetIdiom.Phone;
            propertiesPath = args.FirstOrDefault(a => !a.StartsWith("--")) ?? "properties.json";
            MessagingCenter.Reset();
            DependencyService.Reset();
            SynchronizationContext.SetSynchronizationContext(new UiThread(queue));
            var input = queue;
            new Thread(() =>
            {
                foreach (var command in commands)
                    input.Add(() => Command(command));
                input.Add(() => running = false);
            }) { IsBackground = true }.Start();

            running = true;
            activity = (Activity)Activator.CreateInstance(activityType);
            activity.Create(null);
            // Only a start is ever sent, and nothing here sends sleep or resume, which
            // Xamarin.Forms on Android does when the app leaves the screen and comes back.
            app?.SendStart();
            while (running)
            {
                var wait = timers.Count == 0 ? Timeout.Infinite : (int)Math.Ceiling(Math.Max(0, (timers.Min(t => t.Due) - DateTime.Now).TotalMilliseconds));
                // Due timers run only when the queue is empty, so queued actions always go first,
                // whereas Android's looper runs a due timer ahead of messages posted after it fell
                // due.
                if (queue.TryTake(out var action, wait))
                    action();
                else
                    foreach (var timer in timers.Where(t => t.Due <= DateTime.Now).ToList())
                    {
                        if (timer.Callback())
                            timer.Due = DateTime.Now + timer.Interval;
                        else
                            timers.Remove(timer);
                    }
            }
        }

        static IEnumerable<string> Lines(TextReader reader)
        {
            for (var line = reader.ReadLine(); line != null; line = reader.ReadLine())
                yield return line;
        }

        static void Command(string line)
        {
            var words = line.Trim().Split(' ', 3);
            try
            {
                switch (words[0])
                {
                    case "back": Back(); break;
                    case "key": activity.OnKeyUp(Enum.Parse<Keycode>(words[1]), new KeyEvent()); break;
                    case "type":
                        var entry = (Entry)Find(words[1]);
                        entry.Focus();
                        entry.Text = words.Length > 2 ? words[2] : "";
                        break;
                    case "enter": (Focused as Entry)?.SendCompleted(); break;
                    case "hide": Focused?.Unfocus(); break;
                    case "click": ((Button)Find(words[1])).SendClicked(); break;
                    case "open": Elements(app.MainPage).OfType<Xamarin.Forms.WebView>().First().SendNavigating(words[1]); break;
                    case "quit": running = false; break;
                    case "": break;
                    default: Print("[error] unknown command: " + line); break;
                }
            }
            catch (Exception e) when (e is InvalidCastException || e is IndexOutOfRangeException || e is ArgumentException || e is NullReferenceException)
            {
                Print("[error] " + line + ": no such element or key");
            }
            if (keyboardShown != InputMethodManager.IsAcceptingText)
                Print((keyboardShown = !keyboardShown) ? "[keyboard shown]" : "[keyboard hidden]");
            activity.Window.DecorView.ViewTreeObserver.DispatchOnGlobalLayout();
        }

        static Element Find(string name) => Elements(shown).FirstOrDefault(e => e.Name == name);

        static IEnumerable<Element> Elements(Element element)
        {
            var children = element switch
            {
                ContentPage page => new Element[] { page.Content },
                ScrollView scroll => new Element[] { scroll.Content },
                StackLayout layout => layout.Children.ToArray<Element>(),
                _ => new Element[0],
            };
            return children.Where(c => c != null).SelectMany(Elements).Prepend(element);
        }

        internal static void Print(string text)
        {
            if (screen != null)
                screen.WriteLine(text);
        }

        internal static void Back()
        {
            if (!(modals.Count > 0 ? modals.Peek() : app.MainPage).SendBackButtonPressed())
            {
                Print("[app ended]");
                running = false;
            }
        }

        internal static bool IsModal(Page page) => modals.Contains(page);

        internal static void Load(Application application)
        {
            app = application;
            Appear(application.MainPage);
        }

        // A page that opens is printed, a renderer made for each web view on it, then the page's OnAppearing runs.
        static void Appear(Page page)
        {
            shown = page;
            if (!Elements(page).Contains(Focused))
                Focused = null;
            Print("[page " + page.GetType().Name + "]");
            foreach (var element in Elements(page))
            {
                var line = element switch
                {
                    Label label => "  label: " + label.Text,
                    Entry entry => $"  entry {entry.Name}: {entry.Text}",
                    Button button => $"  button {button.Name}: {button.Text}",
                    Xamarin.Forms.WebView web => "  webview " + web.Name,
                    _ => null,
                };
                if (line != null)
                    Print(line);
            }
            foreach (var web in Elements(page).OfType<Xamarin.Forms.WebView>().Where(w => w.Renderer == null))
            {
                var type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetCustomAttributes<ExportRendererAttribute>())
                    .FirstOrDefault(r => r.Handler == typeof(Xamarin.Forms.WebView))?.Target ?? typeof(WebViewRenderer);
                web.Renderer = (WebViewRenderer)Activator.CreateInstance(type);
                web.Renderer.SetElement(web);
            }
            page.SendAppearing();
        }

        internal static void Focus(VisualElement element)
        {
            if (Focused == element)
                return;
            Focused = element;
            if (element != null)
                Print("[focus] " + element.Name);
        }

        internal static void StartTimer(TimeSpan interval, Func<bool> callback)
            => timers.Add(new Timer { Due = DateTime.Now + interval, Interval = interval, Callback = callback });

        /// <summary>
        /// Json.NET reads whole numbers back as long and nested objects as JObject, so a value
        /// saved as an int is no longer an int after a restart.
        /// </summary>
        internal static IDictionary<string, object> LoadProperties()
            => propertiesPath != null && File.Exists(propertiesPath)
                ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(propertiesPath))
                : new Dictionary<string, object>();

        internal static void SaveProperties(IDictionary<string, object> properties)
            => File.WriteAllText(propertiesPath, JsonConvert.SerializeObject(properties));
    }
}
