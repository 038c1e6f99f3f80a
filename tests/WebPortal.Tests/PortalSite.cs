using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AudioSuite.Tests
{
    /// <summary>
    /// A copy of the built portal hosted by its own start script (.ci/start.d/40-webportal.sh) on
    /// port 8404, so the tests own its Upload folders; the database is the shared SQL stand-in.
    /// </summary>
    public class PortalSite : IDisposable
    {
        readonly int port, fastCgiPort;
        public readonly string Dir;
        public string BaseUrl => "http://127.0.0.1:" + port + "/";

        public PortalSite() : this(8404, 9404, null) { }

        /// <summary>dbCon, when given, replaces the copy's DBCon setting.</summary>
        protected PortalSite(int port, int fastCgiPort, string dbCon)
        {
            this.port = port;
            this.fastCgiPort = fastCgiPort;
            Dir = Path.Combine(Path.GetTempPath(), "audiosuite-webportal-tests-" + port);
            StopFastCgi();
            string src = Path.Combine(TestPaths.Root, "Audio_Demo_Project");
            Bash("rm -rf '" + Dir + "' && cp -r '" + src + "' '" + Dir + "' && cd '" + Dir
                + "' && rm -rf obj Upload UploadFiles WebSideCAR 'FCC OPIF PORTAL'");
            if (dbCon != null)
            {
                string config = PathOf("Web.config");
                File.WriteAllText(config, Regex.Replace(File.ReadAllText(config), "key=\"DBCon\" value=\"[^\"]*\"", "key=\"DBCon\" value=\"" + dbCon + "\""));
            }
            Bash("bash .ci/start.d/40-webportal.sh '" + Dir + "' " + port + " " + fastCgiPort, TestPaths.Root);
        }

        public string PathOf(string relative) => Path.Combine(Dir, relative);

        /// <summary>A browser signed in as the README's user.</summary>
        public Browser SignedIn()
        {
            var browser = new Browser(this);
            Assert.Equal("Success", browser.SignIn(SignInTests.User, SignInTests.Password));
            return browser;
        }

        public void Dispose() => StopFastCgi();

        void StopFastCgi()
        {
            string pidFile = Path.Combine(Environment.GetEnvironmentVariable("SITES_RUN") ?? "/tmp/audiosuite-sites", "fastcgi-" + fastCgiPort + ".pid");
            if (File.Exists(pidFile)) Bash("p=" + File.ReadAllText(pidFile).Trim() + "; grep -qs fastcgi /proc/$p/cmdline && kill $p && sleep 1; true");
        }

        public static string Bash(string command, string dir = null)
        {
            var psi = new ProcessStartInfo("bash", "-c \"" + command.Replace("\"", "\\\"") + "\"")
            { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = dir ?? Path.GetTempPath() };
            using (var p = Process.Start(psi))
            {
                string output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
                p.WaitForExit();
                Assert.True(p.ExitCode == 0, command + ": " + output);
                return output;
            }
        }
    }

    /// <summary>Another copy whose DBCon names a server that does not answer.</summary>
    public class PortalSiteWithoutDatabase : PortalSite
    {
        public PortalSiteWithoutDatabase()
            : base(8405, 9405, "data source=127.0.0.1,1; initial catalog=AudioService; User ID=sa; password=sa; Connect Timeout=3") { }
    }

    /// <summary>One browser session: keeps the session cookie, follows no redirect.</summary>
    public class Browser
    {
        readonly HttpClient http;

        public Browser(PortalSite site)
        {
            http = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = false })
            { BaseAddress = new Uri(site.BaseUrl), Timeout = TimeSpan.FromMinutes(3) };
        }

        /// <summary>Calls a page method as the pages' script does; returns "d", or throws with the server's message.</summary>
        public string Call(string page, string method, object args)
        {
            var body = new StringContent(JsonConvert.SerializeObject(args), Encoding.UTF8, "application/json");
            var response = http.PostAsync(page + "/" + method, body).Result;
            JObject answer = JObject.Parse(response.Content.ReadAsStringAsync().Result);
            if (response.StatusCode != HttpStatusCode.OK) throw new PageMethodException((string)answer["Message"]);
            return (string)answer["d"];
        }

        /// <summary>The rows of the index-th table of the DataSet JSON a method returned.</summary>
        public List<JObject> Rows(string page, string method, object args, int index = 0)
        {
            JObject ds = JObject.Parse(Call(page, method, args));
            return ds.Properties().ElementAt(index).Value.Children<JObject>().ToList();
        }

        public HttpResponseMessage Get(string url) => http.GetAsync(url).Result;

        /// <summary>Where a GET of the page sends you (path only), or null.</summary>
        public string RedirectPath(string url)
        {
            Uri to = Get(url).Headers.Location;
            return to == null ? null : new Uri(http.BaseAddress, to).AbsolutePath;
        }

        public string PostForm(string page, Dictionary<string, string> fields)
            => http.PostAsync(page, new FormUrlEncodedContent(fields)).Result.Content.ReadAsStringAsync().Result;

        public string SignIn(string user, string password)
            => Call("Login.aspx", "ValidateUser", new { arrdata = new { param1 = user, param2 = password } });
    }

    public class PageMethodException : Exception
    {
        public PageMethodException(string message) : base(message) { }
    }

    [CollectionDefinition("portal")]
    public class PortalCollection : ICollectionFixture<PortalSite> { }
}
