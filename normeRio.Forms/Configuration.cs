/*
 * Holds the display's settings and their defaults, and saves them as JSON in the application
 * properties under the "settings" key. It also builds a fixed HTML splash page. MainPage reads
 * this class back from that key, builds its polling address and timers from the server fields, and
 * shows defHTML when updates stop arriving.
 */
using System.Text;
using Xamarin.Forms;

namespace normeRio.Forms
{
    public class Configuration
    {
        /// <summary>
        /// Being internal, this field is skipped when Newtonsoft.Json serializes the object, so
        /// saveConf never stores it.
        /// </summary>
        internal string version = "2.1.1"; // set version

        /// <summary>
        /// MainPage shows this page when no download has succeeded for more than ServerDelayErr
        /// seconds.
        /// </summary>
        public string defHTML;
        public string ServerIP;
        public int ServerPort;
        public int ServerIDuloha;
        /// <summary>
        /// Seconds between refresh requests in MainPage's repeating timer.
        /// </summary>
        public int ServerInterval;
        /// <summary>
        /// Seconds without a successful download before the error page replaces the content;
        /// MainPage checks this once per second.
        /// </summary>
        public int ServerDelayErr;
        /// <summary>
        /// A null or empty value lets the back button open settings without asking for a password.
        /// </summary>
        public string SettingsPassword;
        /// <summary>
        /// 0 requests landscape, and 1 and 2 request the two portrait variants; any other value
        /// sends no orientation message.
        /// </summary>
        public int Orientation;

        /// <summary>
        /// These values stay in effect only when no saved "settings" entry exists.
        /// </summary>
        public Configuration()
        { // default

            defHTML = "<HTML><BODY><P>Úlohu nelze načíst!</BODY></HTML>";
            ServerIP = "203.0.113.10";
            ServerPort = 4050;
            ServerIDuloha = 1;
            ServerInterval = 10;
            ServerDelayErr = 30;
            SettingsPassword = "";
            Orientation = 0;
        }

        /// <summary>
        /// Serializes all public fields and starts saving the properties without awaiting, so the
        /// method returns before the write finishes.
        /// </summary>
        public void saveConf()
        {
            App.Current.Properties["settings"] = Newtonsoft.Json.JsonConvert.SerializeObject(this);
            App.Current.SavePropertiesAsync();
        }

        /// <summary>
        /// Returns a self-contained splash page; its font and images use relative URLs, so they
        /// resolve against the base URL the page is loaded with.
        /// </summary>
        public string getFirsHTML()
        {

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<!DOCTYPE HTML>");
            sb.AppendLine("<html>");
            sb.AppendLine("<head>");
            sb.AppendLine("<meta charset = \"utf -8\">"); // ceska vychozi
            sb.AppendLine("<title> plusDisplay </title>");
            sb.AppendLine("<script type = \"text/javascript\" >");
            // Script helper that replaces the inner HTML of the element with the given id, such as
            // ver1 below.
            sb.AppendLine("function replace(id, newContent)");
            sb.AppendLine("{");
            sb.AppendLine(" document.getElementById(id).innerHTML = newContent;");
            sb.AppendLine("}");
            sb.AppendLine("</script>");
            sb.AppendLine("<style>");
            sb.AppendLine("@font-face {");
            sb.AppendLine("font-family: 'Roboto-Light';");
            sb.AppendLine("src: url('Roboto-Light.ttf');");
            sb.AppendLine("}");
            sb.AppendLine("body {");
            sb.AppendLine("width: 100 %;");
            sb.AppendLine("height: 100 %;");
            sb.AppendLine("background-color: #38AAA4;");
            sb.AppendLine("color: white;");
            sb.AppendLine("font-family: 'Roboto-Light', Fallback, sans - serif;");
            sb.AppendLine("font-size: 34pt;");
            sb.AppendLine("margin: 0px;");
            sb.AppendLine("}");
            sb.AppendLine(".verze {");
            sb.AppendLine("position: absolute;");
            sb.AppendLine("right: 80px;");
            sb.AppendLine("top: 80px;");
            sb.AppendLine("font-size: 20pt;");
            sb.AppendLine("}");
            sb.AppendLine(".prostredek {");
            sb.AppendLine("sb.AppendLine(\"width: 100 %; ");
            sb.AppendLine("text-align: center;");
            sb.AppendLine("position: absolute;");
            sb.AppendLine("top: 41 %;");
            sb.AppendLine("transform: translateY(-50 %);");
            sb.AppendLine("}");
            sb.AppendLine(".web {");
            sb.AppendLine("position: absolute;");
            sb.AppendLine("left: 80px;");
            sb.AppendLine("bottom: 80px;");
            sb.AppendLine("font-size: 34pt;");
            sb.AppendLine("}");
            sb.AppendLine(".logo {");
            sb.AppendLine("position: absolute;");
            sb.AppendLine("right: 80px;");
            sb.AppendLine("bottom: 80px;");
            sb.AppendLine("}");
            sb.AppendLine(".obrazek img {");
            sb.AppendLine("width: 27 %;");
            sb.AppendLine("}");
            sb.AppendLine(".konfigurace {");
            sb.AppendLine("margin-top: 20px;");
            sb.AppendLine("}");
            sb.AppendLine("</style>");
            sb.AppendLine("</head>");
            sb.AppendLine("<body>");
            sb.AppendLine("<div class=\"content-wrapper\"></div>");
            sb.AppendLine("<div class=\"content\"> ");
            sb.AppendLine("<div id = \"ver1\" class=\"verze\">verze aplikace: 1.1.1</div>");
            sb.AppendLine("<div class=\"logo\" ><img src=\"pd_ITF.png\" ></div>");
            sb.AppendLine("<div class=\"web\" > www.vendor-site.example</div>");
            sb.AppendLine("<div class=\"prostredek\" > ");
            sb.AppendLine("<div class=\"obrazek\" > ");
            sb.AppendLine("<img src = \"pd_intro.png\" > ");
            sb.AppendLine("</div >");
            sb.AppendLine("<div class=\"konfigurace\" > načítám konfiguraci...</div>");
            sb.AppendLine("</div>");
            sb.AppendLine("</div>");
            sb.AppendLine("</body>");
            sb.AppendLine("</html>");

            return sb.ToString();
        }
    }
}
