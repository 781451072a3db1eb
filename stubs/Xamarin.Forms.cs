// Stand-in for Xamarin.Forms and Xamarin.Forms.Platform.Android: only the members that plusDisplay and its XAML use,
// run by the stand-in device in AndroidDevice.cs. Nothing here is drawn: what the screen shows is printed.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Linq;
using StandIn;

namespace Xamarin.Forms
{
    /// <summary>
    /// These Xamarin.Forms classes only hold values and raise events when the device asks. Layout
    /// options, colors, padding and keyboards are kept but not used, and pages, alerts and web view
    /// sources are printed rather than drawn.
    /// </summary>
    public class Element
    {
        internal string Name;
    }

    public class VisualElement : Element
    {
        public Color BackgroundColor { get; set; }
        public int TabIndex { get; set; }
        public bool IsTabStop { get; set; } = true;

        public bool Focus()
        {
            AndroidDevice.Focus(this);
            // The result is always true, even for a label or with IsTabStop false, whereas in
            // Xamarin.Forms the result tells whether the element took the focus.
            return true;
        }

        public void Unfocus()
        {
            if (AndroidDevice.Focused == this)
                AndroidDevice.Focus(null);
        }
    }

    public class View : VisualElement
    {
        public LayoutOptions HorizontalOptions { get; set; }
        public LayoutOptions VerticalOptions { get; set; }
    }

    public class StackLayout : View
    {
        public Thickness Padding { get; set; }
        public IList<View> Children { get; } = new List<View>();
    }

    public class ScrollView : View
    {
        public View Content { get; set; }
    }

    public class Label : View
    {
        public string Text { get; set; }
    }

    public class Entry : View
    {
        public string Text { get; set; }
        public Keyboard Keyboard { get; set; }
        public event EventHandler Completed;

        internal void SendCompleted() => Completed?.Invoke(this, EventArgs.Empty);
    }

    public class Button : View
    {
        public string Text { get; set; }
        public event EventHandler Clicked;

        internal void SendClicked() => Clicked?.Invoke(this, EventArgs.Empty);
    }

    public class WebView : View
    {
        WebViewSource source;
        internal Platform.Android.WebViewRenderer Renderer;

        public event EventHandler<WebNavigatingEventArgs> Navigating;

        public WebViewSource Source
        {
            get => source;
            set
            {
                source = value;
                AndroidDevice.Print("[webview] " + (value as HtmlWebViewSource)?.Html);
            }
        }

        internal void SendNavigating(string url) => Navigating?.Invoke(this, new WebNavigatingEventArgs(url));
    }

    public class WebViewSource
    {
    }

    public class HtmlWebViewSource : WebViewSource
    {
        public string Html { get; set; }
        public string BaseUrl { get; set; }
    }

    public class WebNavigatingEventArgs : EventArgs
    {
        public WebNavigatingEventArgs(string url) => Url = url;
        public string Url { get; }
    }

    public struct Color
    {
        public static readonly Color White = Parse("#FFFFFF");

        public int Argb;

        public static Color Parse(string hex)
            => new Color { Argb = int.Parse((hex.Length == 7 ? "FF" : "") + hex.TrimStart('#'), NumberStyles.HexNumber) };
    }

    public struct Thickness
    {
        public double Left, Top, Right, Bottom;

        public static Thickness Parse(string text)
        {
            // Only the four-value form left,top,right,bottom is read here. The one-value and
            // two-value forms that Xamarin.Forms accepts throw IndexOutOfRangeException.
            var v = text.Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            return new Thickness { Left = v[0], Top = v[1], Right = v[2], Bottom = v[3] };
        }
    }

    public sealed class LayoutOptions
    {
        public static readonly LayoutOptions FillAndExpand = new LayoutOptions();
    }

    public sealed class Keyboard
    {
        public static Keyboard Text { get; } = new Keyboard();
        public static Keyboard Numeric { get; } = new Keyboard();
    }

    public class Page : VisualElement
    {
        public INavigation Navigation => AndroidDevice.Navigation;

        public event EventHandler Disappearing;

        protected virtual void OnAppearing()
        {
        }

        protected virtual void OnDisappearing()
        {
        }

        // A modal page closes itself on back; the main page leaves it to the device, which ends the app.
        protected virtual bool OnBackButtonPressed()
        {
            if (!AndroidDevice.IsModal(this))
                return false;
            Navigation.PopModalAsync();
            return true;
        }

        public bool SendBackButtonPressed() => OnBackButtonPressed();

        public Task DisplayAlert(string title, string message, string cancel)
        {
            AndroidDevice.Print($"[alert] {title}: {message} [{cancel}]");
            // The task completes at once, whereas in Xamarin.Forms it completes when the user
            // dismisses the alert.
            return Task.CompletedTask;
        }

        internal void SendAppearing() => OnAppearing();

        internal void SendDisappearing()
        {
            OnDisappearing();
            Disappearing?.Invoke(this, EventArgs.Empty);
        }
    }

    public class ContentPage : Page
    {
        public View Content { get; set; }
    }

    public interface INavigation
    {
        Task PushModalAsync(Page page);
        Task<Page> PopModalAsync();
    }

    public class Application : Element
    {
        public Application()
        {
            Current = this;
            Properties = AndroidDevice.LoadProperties();
        }

        public static Application Current { get; set; }
        public Page MainPage { get; set; }
        public IDictionary<string, object> Properties { get; }

        public Task SavePropertiesAsync()
        {
            AndroidDevice.SaveProperties(Properties);
            return Task.CompletedTask;
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnSleep()
        {
        }

        protected virtual void OnResume()
        {
        }

        internal void SendStart() => OnStart();
    }

    public interface IMessagingCenter
    {
        void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class;
    }

    public class MessagingCenter : IMessagingCenter
    {
        /// <summary>
        /// Subscribers are held by strong references, whereas Xamarin.Forms holds them weakly, so a
        /// subscriber that never unsubscribes stays alive and keeps getting messages.
        /// </summary>
        static readonly List<(string Message, Type Sender, Type Args, object Subscriber, Action<object, object> Callback)> subscriptions = new();

        public static IMessagingCenter Instance { get; } = new MessagingCenter();

        public static void Send<TSender>(TSender sender, string message) where TSender : class
            => Deliver(message, typeof(TSender), null, sender, null);

        void IMessagingCenter.Send<TSender, TArgs>(TSender sender, string message, TArgs args)
            => Deliver(message, typeof(TSender), typeof(TArgs), sender, args);

        public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback) where TSender : class
            => subscriptions.Add((message, typeof(TSender), null, subscriber, (s, a) => callback((TSender)s)));

        public static void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback) where TSender : class
            => subscriptions.Add((message, typeof(TSender), typeof(TArgs), subscriber, (s, a) => callback((TSender)s, (TArgs)a)));

        public static void Unsubscribe<TSender, TArgs>(object subscriber, string message) where TSender : class
            => subscriptions.RemoveAll(s => s.Subscriber == subscriber && s.Message == message && s.Sender == typeof(TSender) && s.Args == typeof(TArgs));

        internal static void Reset() => subscriptions.Clear();

        static void Deliver(string message, Type sender, Type args, object source, object value)
        {
            foreach (var s in subscriptions.Where(s => s.Message == message && s.Sender == sender && s.Args == args).ToList())
                s.Callback(source, value);
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class DependencyAttribute : Attribute
    {
        public DependencyAttribute(Type implementorType) => Implementor = implementorType;
        public Type Implementor { get; }
    }

    public static class DependencyService
    {
        static readonly Dictionary<Type, object> instances = new();

        public static T Get<T>() where T : class
        {
            if (!instances.TryGetValue(typeof(T), out var instance))
            {
                var type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetCustomAttributes<DependencyAttribute>())
                    .Select(d => d.Implementor).FirstOrDefault(typeof(T).IsAssignableFrom);
                instances[typeof(T)] = instance = type == null ? null : Activator.CreateInstance(type);
            }
            return (T)instance;
        }

        internal static void Reset() => instances.Clear();
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class ExportRendererAttribute : Attribute
    {
        public ExportRendererAttribute(Type handler, Type target)
        {
            Handler = handler;
            Target = target;
        }

        public Type Handler { get; }
        public Type Target { get; }
    }

    public enum TargetIdiom
    {
        Phone,
        TV,
    }

    public static class Device
    {
        public static TargetIdiom Idiom => AndroidDevice.Idiom;

        public static void StartTimer(TimeSpan interval, Func<bool> callback) => AndroidDevice.StartTimer(interval, callback);
    }

    public static class Forms
    {
        public static Android.Content.Context Context { get; private set; }

        /// <summary>
        /// Only the context is kept. Renderers and dependency services are found later by scanning
        /// the loaded assemblies for ExportRenderer and Dependency attributes, whereas
        /// Xamarin.Forms registers them during Init.
        /// </summary>
        public static void Init(Android.Content.Context activity, Android.OS.Bundle bundle) => Context = activity;
    }
}

namespace Xamarin.Forms.Xaml
{
    public enum XamlCompilationOptions
    {
        Compile,
    }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Module)]
    public class XamlCompilationAttribute : Attribute
    {
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions) => XamlCompilationOptions = xamlCompilationOptions;
        public XamlCompilationOptions XamlCompilationOptions { get; }
    }

    // Loads the .xaml embedded beside a page: creates its elements, sets their attributes, hooks their events to the
    // page's methods and fills the page's x:Name fields. Attached properties (NavigationPage.*, Grid.Row) have no effect.
    public static class Extensions
    {
        static readonly XNamespace x = "http://schemas.microsoft.com/winfx/2009/xaml";

        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
        {
            var assembly = callingType.Assembly;
            var name = assembly.GetManifestResourceNames().Single(n => n.EndsWith("." + callingType.Name + ".xaml"));
            using (var stream = assembly.GetManifestResourceStream(name))
                Apply(view, XDocument.Load(stream).Root, view);
            return view;
        }

        static object Create(XElement xml, object owner)
        {
            // The XML namespace is ignored and every element is looked up as a Xamarin.Forms type
            // in this assembly, so a custom control from another namespace throws
            // TypeLoadException.
            var element = Activator.CreateInstance(typeof(Element).Assembly.GetType("Xamarin.Forms." + xml.Name.LocalName, true));
            Apply(element, xml, owner);
            return element;
        }

        static void Apply(object target, XElement xml, object owner)
        {
            var type = target.GetType();
            foreach (var attribute in xml.Attributes().Where(a => !a.IsNamespaceDeclaration && !a.Name.LocalName.Contains('.')))
            {
                if (attribute.Name == x + "Name")
                {
                    ((Element)target).Name = attribute.Value;
                    owner.GetType().GetField(attribute.Value, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(owner, target);
                }
                else if (type.GetEvent(attribute.Name.LocalName) is EventInfo e)
                    e.AddEventHandler(target, Delegate.CreateDelegate(e.EventHandlerType, owner, attribute.Value));
                else if (attribute.Name.Namespace != x)
                {
                    var property = type.GetProperty(attribute.Name.LocalName);
                    property.SetValue(target, Convert(attribute.Value, property.PropertyType));
                }
            }
            foreach (var child in xml.Elements())
            {
                if (child.Name.LocalName.Contains('.'))
                {
                    if (child.HasElements)
                        type.GetProperty(child.Name.LocalName.Split('.')[1]).SetValue(target, Create(child.Elements().Single(), owner));
                }
                else if (target is StackLayout layout)
                    layout.Children.Add((View)Create(child, owner));
                else
                    type.GetProperty("Content").SetValue(target, Create(child, owner));
            }
        }

        // A value is a string, a named static member of its type (FillAndExpand, Numeric), an enum, or what its type's Parse reads.
        static object Convert(string value, Type type)
        {
            if (type == typeof(string))
                return value;
            if (type.GetField(value, BindingFlags.Public | BindingFlags.Static) is FieldInfo field)
                return field.GetValue(null);
            if (type.GetProperty(value, BindingFlags.Public | BindingFlags.Static) is PropertyInfo property)
                return property.GetValue(null);
            if (type.IsEnum)
                return Enum.Parse(type, value);
            // Markup extensions such as {Binding} or {StaticResource} are not evaluated as in
            // Xamarin.Forms. Their text is stored as is for a string and otherwise parsed like any
            // other value.
            return type.GetMethod("Parse", new[] { typeof(string) }).Invoke(null, new object[] { value });
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        protected void LoadApplication(Application application) => AndroidDevice.Load(application);
    }

    public class Resource
    {
        public class Layout
        {
            public const int Tabbar = 0x7f0c0001;
            public const int Toolbar = 0x7f0c0002;
        }
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement newElement) => NewElement = newElement;
        public TElement NewElement { get; }
    }

    // Used for a web view unless another renderer is exported for it; its Control is the device's web view.
    public class WebViewRenderer
    {
        public global::Android.Webkit.WebView Control { get; private set; }

        protected virtual void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            if (Control == null && e.NewElement != null)
                Control = new global::Android.Webkit.WebView();
        }

        internal void SetElement(WebView element)
        {
            OnElementChanged(new ElementChangedEventArgs<WebView>(element));
            var settings = Control.Settings;
            AndroidDevice.Print($"[webview settings] MediaPlaybackRequiresUserGesture={settings.MediaPlaybackRequiresUserGesture} "
                + $"UseWideViewPort={settings.UseWideViewPort} UserAgentString={settings.UserAgentString}");
        }
    }
}
