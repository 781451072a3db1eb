/*
 * These xUnit tests drive the Android app through a Tablet and answer its HTTP polls with a
 * PageServer. Each test stores settings that point at the server's port, starts the app, then
 * alternates sending commands with waiting for lines on the device screen. Each WaitFor returns
 * the position just after its match, and that position is passed to the next wait, so a later
 * expectation only matches text that appears afterwards. Between waits the tests change served
 * pages, silence the server or count its requests, and check how the polling app reacts.
 */
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace normeRio.Tests
{
    public class JobTests : System.IDisposable
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so every test gets a fresh server on
        /// its own port, and Dispose closes it afterwards.
        /// </summary>
        readonly PageServer server = new PageServer();

        public JobTests()
        {
            // Stored settings default to id 1, so the app first polls /slip/1. The /slip/2 page is
            // there for tests that switch to it.
            server.Pages["/slip/1"] = "<p>Úloha 1</p>";
            server.Pages["/slip/2"] = "<p>Úloha 2</p>";
        }

        public void Dispose() => server.Dispose();

        [Fact]
        public void StartIsFullScreenKeepsTheScreenOnAndRequestsTheStoredOrientation()
        {
            // Orientation 2 in the stored settings is expected to come out as ReversePortrait.
            // Each wait here searches from the start, so these lines check presence, not order.
            using var tablet = new Tablet(Tablet.Store(server.Port, orientation: 2));
            tablet.WaitFor("[window] Fullscreen");
            tablet.WaitFor("[window] KeepScreenOn, Fullscreen");
            tablet.WaitFor("[orientation] ReversePortrait");
        }

        [Fact]
        public void TaskPageIsShownAndShownAgainWhenItChanges()
        {
            using var tablet = new Tablet(Tablet.Store(server.Port));
            // The changed page has to appear after the first showing, which proves that the next
            // poll picked up the new content.
            var at = tablet.WaitFor("[webview] <p>Úloha 1</p>");
            server.Pages["/slip/1"] = "<p>Úloha 1 změněná</p>";
            tablet.WaitFor("[webview] <p>Úloha 1 změněná</p>", at);
        }

        [Fact]
        public void ErrorPageWhileTheServerIsSilentThenTheTaskPageAgain()
        {
            using var tablet = new Tablet(Tablet.Store(server.Port));
            var at = tablet.WaitFor("[webview] <p>Úloha 1</p>");
            server.Silent = true;
            // While the server is silent no response comes back, so the app shows its own error
            // page; once the server answers again the task page returns.
            at = tablet.WaitFor("[webview] <HTML><BODY><P>Úlohu nelze načíst!</BODY></HTML>", at);
            server.Silent = false;
            tablet.WaitFor("[webview] <p>Úloha 1</p>", at);
        }

        [Fact]
        public void LinkToASlipBecomesThePolledAddress()
        {
            using var tablet = new Tablet(Tablet.Store(server.Port));
            var at = tablet.WaitFor("[webview] <p>Úloha 1</p>");
            tablet.Send("open " + server.Url("/slip/2"));
            tablet.WaitFor("[webview] <p>Úloha 2</p>", at);
        }

        [Fact]
        public void SettingsAreSavedSurviveARestartAndTheNewAddressIsPolled()
        {
            var properties = Tablet.Store(server.Port);
            using (var tablet = new Tablet(properties))
            {
                var at = tablet.WaitFor("[webview] <p>Úloha 1</p>");
                // Two backs leave the task view for MainPage, and polling still goes on there,
                // because the changed page is shown; a further back opens Settings.
                tablet.Send("back", "back");
                at = tablet.WaitFor("[page MainPage]", at);
                server.Pages["/slip/1"] = "<p>Úloha 1 změněná</p>";
                at = tablet.WaitFor("[webview] <p>Úloha 1 změněná</p>", at);
                tablet.Send("back");
                at = tablet.WaitFor("[page Settings]", at);
                tablet.WaitFor($"entry tbPort: {server.Port}", at);
                // The non-numeric port "x" must be refused with the alert, and "hide" closes the
                // keyboard first, because a shown keyboard pauses polling.
                tablet.Send("type tbIDulohy 2", "hide", "type tbPort x", "click btSave");
                at = tablet.WaitFor("[alert] Nastavení: Zadejte čísla do číselných polí [Znovu]", at);
                tablet.Send("type tbPort " + server.Port, "type tbInterval 2", "click btSave");
                tablet.WaitFor("[webview] <p>Úloha 2</p>", at);
                var requests = server.Requests;
                // With an interval of 2 s, about 4 s / 2 s = 2 requests are expected. The range
                // 1–3 allows for timing slack.
                Thread.Sleep(4000);
                Assert.InRange(server.Requests - requests, 1, 3);
                // Saved settings are a JSON string under the "settings" property, and these two
                // fields are expected next to each other.
                Assert.Contains("\"ServerIDuloha\":2,\"ServerInterval\":2", (string)Xamarin.Forms.Application.Current.Properties["settings"]);
            }
            // A second Tablet on the same properties file shows that the saved id 2 is still
            // polled after a restart.
            using (var tablet = new Tablet(properties))
            {
                tablet.WaitFor("[webview] <p>Úloha 2</p>");
                Assert.Contains("\"ServerIDuloha\":2,\"ServerInterval\":2", (string)Xamarin.Forms.Application.Current.Properties["settings"]);
            }
        }

        [Fact]
        public void WithAPasswordBackAsksForItAndOnlyTheRightOneOpensSettings()
        {
            using var tablet = new Tablet(Tablet.Store(server.Port, password: "1234"));
            tablet.WaitFor("[webview] <p>Úloha 1</p>");
            tablet.Send("back", "back");
            // With a password set, the first back shows the Password page and the second returns
            // to MainPage, which must appear after it.
            var at = tablet.WaitFor("[page MainPage]", tablet.WaitFor("[page Password]"));
            server.Pages["/slip/1"] = "<p>Úloha 1 změněná</p>";
            at = tablet.WaitFor("[webview] <p>Úloha 1 změněná</p>", at);
            tablet.Send("back");
            at = tablet.WaitFor("[page Password]", at);
            tablet.Send("type tbPassword 4321", "click btPass");
            at = tablet.WaitFor("[alert] Heslo: Zadané heslo je nesprávné [Znovu]", at);
            // This checks the whole screen, so Settings must never have opened after the wrong
            // password.
            Assert.DoesNotContain("[page Settings]", tablet.Text);
            tablet.Send("type tbPassword 1234", "click btPass");
            tablet.WaitFor("[page Settings]", at);
        }

        [Fact]
        public void ServicePasswordAlsoOpensSettings()
        {
            using var tablet = new Tablet(Tablet.Store(server.Port, password: "1234"));
            tablet.WaitFor("[webview] <p>Úloha 1</p>");
            // The literal SERVICE_PASSWORD is accepted even though the stored password is 1234.
            tablet.Send("back", "type tbPassword SERVICE_PASSWORD", "click btPass");
            tablet.WaitFor("[page Settings]");
        }

        [Fact]
        public void PollingStopsWhileTheKeyboardShowsAndGoesOnAtTheSameAddressWhenItHides()
        {
            using var tablet = new Tablet(Tablet.Store(server.Port));
            tablet.WaitFor("[webview] <p>Úloha 1</p>");
            tablet.Send("open " + server.Url("/slip/2"));
            var at = tablet.WaitFor("[webview] <p>Úloha 2</p>");
            // Without a password, back goes straight to Settings. Typing then hiding, then typing
            // again, brings the keyboard into the shown state.
            tablet.Send("back", "type tbIP 127.0.0.1", "hide");
            at = tablet.WaitFor("[keyboard hidden]", at);
            tablet.Send("type tbIP 127.0.0.1");
            at = tablet.WaitFor("[keyboard shown]", at);
            server.Pages["/slip/2"] = "<p>Úloha 2 změněná</p>";
            // 2.5 s is longer than the 1 s stored interval, so a running poll would have shown the
            // change by now.
            Thread.Sleep(2500);
            Assert.DoesNotContain("změněná", tablet.Text.Substring(at));
            tablet.Send("hide");
            // After hiding, polling resumes at /slip/2, the opened address, not at the stored id
            // 1.
            tablet.WaitFor("[webview] <p>Úloha 2 změněná</p>", at);
        }

        [Fact]
        public void OnATvTheDpadKeysGoBackSaveAndFocusAndEnterMovesOnOrSaves()
        {
            // The "--tv" flag makes the app show the TV control hint and handle the D-pad keys.
            using var tablet = new Tablet(Tablet.Store(server.Port), "--tv");
            tablet.WaitFor("[webview] <p>Úloha 1</p>");
            tablet.Send("back");
            var at = tablet.WaitFor("label: Verze: 2.0.8 , Android TV ovládání: Vlevo = zpět, Vpravo = uložit, Dolů = editace");
            tablet.Send("key DpadDown");
            at = tablet.WaitFor("[focus] tbIP", at);
            tablet.Send("enter");
            at = tablet.WaitFor("[focus] tbPort", at);
            tablet.Send("key DpadLeft");
            at = tablet.WaitFor("[page MainPage]", at);
            tablet.Send("back", "type tbIDulohy 2", "key DpadRight");
            at = tablet.WaitFor("[webview] <p>Úloha 2</p>", at);
            // Enter on tbHeslo saves, as DpadRight does, so the page for the retyped id 1 is
            // shown.
            tablet.Send("back", "type tbIDulohy 1", "type tbHeslo", "enter");
            tablet.WaitFor("[webview] <p>Úloha 1</p>", at);
        }

        [Fact]
        public void TheWebViewGetsADesktopUserAgentAWideViewPortAndMediaWithoutAGesture()
        {
            using var tablet = new Tablet(Tablet.Store(server.Port));
            tablet.WaitFor("[webview settings] MediaPlaybackRequiresUserGesture=False UseWideViewPort=True "
                + "UserAgentString=Mozilla/5.0 (X11; U; Linux i686; en-US; rv:1.9.0.4) Gecko/20100101 Firefox/4.0");
        }

        [Fact]
        public void AnUnchangedPageIsNotShownAgain()
        {
            using var tablet = new Tablet(Tablet.Store(server.Port));
            tablet.WaitFor("[webview] <p>Úloha 1</p>");
            // At the 1 s interval about three more polls return the same content. A single match
            // shows that unchanged HTML is not loaded into the web view again.
            Thread.Sleep(3000);
            Assert.Single(Regex.Matches(tablet.Text, "Úloha 1"));
        }

        [Fact]
        public void AnAddressWithoutSlipIsNotTaken()
        {
            using var tablet = new Tablet(Tablet.Store(server.Port));
            var at = tablet.WaitFor("[webview] <p>Úloha 1</p>");
            // /napoveda has no /slip/ in it, so polling stays on /slip/1, which the changed slip 1
            // page proves.
            tablet.Send("open " + server.Url("/napoveda"));
            server.Pages["/slip/1"] = "<p>Úloha 1 změněná</p>";
            tablet.WaitFor("[webview] <p>Úloha 1 změněná</p>", at);
        }
    }
}
