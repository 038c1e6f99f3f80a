/*
 * Drives the web portal through a `Browser` against the shared `PortalSite`. It covers sign-in and
 * refusal, redirects and refused page methods without a session, add-and-edit round trips for
 * users and FTP servers, the view switch link, and how data-layer and connection errors reach the
 * caller. Each test starts its own `Browser`, or takes a signed-in one from `site.SignedIn()`, so
 * a test's session belongs to that object. xUnit makes a new class instance for each test, so
 * `unique` differs per test and keeps the names of inserted users and servers apart on the shared
 * database.
 */
using System;
using System.Linq;
using System.Net;
using Xunit;

namespace AudioSuite.Tests
{
    /// <summary>B1 sign-in and session, B2 users, B3 FTP server settings, B8 the view switch, and the rules under them.</summary>
    [Collection("portal")]
    public class SignInTests
    {
        /// <summary>
        /// The refused-sign-in theory also reuses `User`, paired with a wrong password, to show
        /// that a known name alone is not enough.
        /// </summary>
        public const string User = "admin", Password = "Admin@123";
        readonly PortalSite site;
        /// <summary>
        /// Eight hex characters cut from a new GUID, added to every name this test inserts.
        /// </summary>
        readonly string unique = Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// The constructor receives the site from the "portal" collection, so every test class in
        /// that collection works against one running portal, and xUnit does not run them in
        /// parallel with each other.
        /// </summary>
        public SignInTests(PortalSite site) { this.site = site; }

        [Fact]
        public void SignIn_WithTheReadmeUser_OpensTheRecordings()
        {
            var browser = new Browser(site);
            // The same `Browser` is refused before signing in and gets 200 afterwards, so the
            // session lives in this instance.
            Assert.Equal("/Login.aspx", browser.RedirectPath("AudioList_New.aspx"));
            Assert.Equal("Success", browser.SignIn(User, Password));
            Assert.Equal(HttpStatusCode.OK, browser.Get("AudioList_New.aspx").StatusCode);
        }

        // BO.ValidateUser reads "Enter Correct..." and "Invalid..." answers as errors.
        [Theory]
        [InlineData("", "x")]
        [InlineData("nobody-here", "x")]
        [InlineData(User, "wrong")]
        public void SignIn_Refused_LeavesNoSession(string user, string password)
        {
            var browser = new Browser(site);
            Assert.Equal("Fail", browser.SignIn(user, password));
            // After a refused sign-in the page still answers with a redirect rather than 200.
            Assert.Equal(HttpStatusCode.Found, browser.Get("AudioList_New.aspx").StatusCode);
        }

        [Theory]
        [InlineData("AudioList_New.aspx")]
        [InlineData("EmployeeRegister.aspx")]
        [InlineData("Audio_Event_ListDetail_New.aspx?str=x")]
        public void PagesWithoutASession_SendYouToLogin(string page)
        {
            // Each page, including one with a query string, should redirect to the login path.
            Assert.Equal("/Login.aspx", new Browser(site).RedirectPath(page));
        }

        // Page methods skip Page_Load, so each checks the session itself.
        [Theory]
        [InlineData("EmployeeRegister.aspx", "GetUserList")]
        [InlineData("EmployeeRegister.aspx", "GetUserList1")]
        [InlineData("EmployeeRegister.aspx", "ManageUserReg")]
        [InlineData("AudioList_New.aspx", "BindXMlDataToList")]
        public void PageMethodsWithoutASession_AreRefused(string page, string method)
        {
            // Builds arguments that fit each method's parameters: `GetUserList1` takes a user id,
            // `ManageUserReg` takes an object holding a one-row employee list plus a mode, and the
            // others take none.
            object args = method == "GetUserList1" ? new { userid = "1" } : method == "ManageUserReg" ? new { objUser = new { tblEmployeeList =
                new[] { new { Id = 0, UserName = "guest-" + unique, Password = "pw", UserRole = "User" } }, mode = "Insert" } } : (object)new { };
            // Only the exact message passes, not just any failure.
            Assert.Equal("Please sign in.", Assert.Throws<PageMethodException>(() => new Browser(site).Call(page, method, args)).Message);
        }

        [Fact]
        public void Users_AddEditSave_TheUserSignsIn()
        {
            var browser = site.SignedIn();
            string name = "clerk-" + unique;
            // Sends one row for `name`: with Id 0 and "Insert" it adds the user, with an existing
            // Id and "Update" it changes it. The answer text is the message and the status joined
            // by " &^ ".
            object Save(int id, string password, string mode) => browser.Call("EmployeeRegister.aspx", "ManageUserReg",
                new { objUser = new { tblEmployeeList = new[] { new { Id = id, UserName = name, Password = password, UserRole = "User" } }, mode } });
            Assert.Equal("Saved Successfully! &^ Success", Save(0, "first-pw", "Insert"));
            // `Single` fails if the unique name is missing or listed twice, so the insert added
            // exactly one row.
            var row = browser.Rows("EmployeeRegister.aspx", "GetUserList", new { }).Single(r => (string)r["UserName"] == name);
            int id = (int)row["Id"];
            var edit = browser.Rows("EmployeeRegister.aspx", "GetUserList1", new { userid = id.ToString() }).Single();
            // The edit lookup hands back the password as it was saved.
            Assert.Equal("first-pw", (string)edit["Password"]);
            Assert.Equal("Saved Successfully! &^ Success", Save(id, "second-pw", "Update"));
            // Fresh browsers sign in as the new user, so the admin session takes no part; the old
            // password must fail and the new one succeed.
            Assert.Equal("Fail", new Browser(site).SignIn(name, "first-pw"));
            Assert.Equal("Success", new Browser(site).SignIn(name, "second-pw"));
        }

        [Fact]
        public void FtpServers_AddEditListAndRenameCheck()
        {
            var browser = site.SignedIn();
            string name = "ftp-" + unique;
            // Sends one FTP server row named `name`; `AllowRename` is true here so the rename
            // lookup below can be checked.
            object Save(int id, string address, string mode) => browser.Call("Settings.aspx", "ManageServerSetting",
                new { objUser = new { tblServerSettingList = new[] { new { Id = id, FriendlyName = name, Address = address, Port = "21",
                    ActiveMode = false, Username = "anonymous", Password = "x", StartingDirectory = "incoming", AllowRename = true, LoginUser = 0 } }, mode } });
            Assert.Equal("Saved Successfully! &^ Success", Save(0, "ftp://127.0.0.1", "Insert"));
            // A second insert with the same friendly name answers an error. The `Single` on the
            // next line also shows that no second row was added.
            Assert.Equal("Friendly Name already exists &^ Error", Save(0, "ftp://127.0.0.1", "Insert"));
            int id = (int)browser.Rows("Settings.aspx", "GetServerSetting", new { }).Single(r => (string)r["FriendlyName"] == name)["Id"];
            Assert.Equal("Saved Successfully! &^ Success", Save(id, "ftp://127.0.0.2", "Update"));
            // Reading the row back by id shows the update replaced the address.
            Assert.Equal("ftp://127.0.0.2", (string)browser.Rows("Settings.aspx", "GetServerSetting1", new { userid = id.ToString() }).Single()["Address"]);
            const string events = "Audio_Event_ListDetail_New.aspx";
            // The events page sees the same server: it appears in the friendly-name list, and the
            // rename lookup gives one row with the saved flag.
            Assert.Contains(browser.Rows(events, "GetFriendlyName", new { }), r => (string)r["FriendlyName"] == name);
            var chosen = browser.Rows(events, "GetAllowReName", new { Friendlyname = name }).Single();
            Assert.True((bool)chosen["AllowRename"]);
            // An unknown friendly name gives an empty list, not an error.
            Assert.Empty(browser.Rows(events, "GetAllowReName", new { Friendlyname = "none-" + unique }));
        }

        [Fact]
        public void ViewSwitcher_SwitchesToTheOtherViewAndBack()
        {
            var browser = new Browser(site);
            // No session is needed; "Settings" has no .aspx extension, and the page that answers
            // is expected to offer the switch.
            string page = browser.Get("Settings").Content.ReadAsStringAsync().Result;
            Assert.Contains("Desktop view", page);
            string link = "/__FriendlyUrls_SwitchView/Mobile?ReturnUrl=%2fSettings";
            Assert.Contains(link, page);
            // Following the switch link should redirect back to its `ReturnUrl`.
            Assert.Equal("/Settings", browser.RedirectPath(link));
            // The same `Browser` then sees the mobile label and a link back to Desktop, so the
            // choice is remembered for it.
            Assert.Contains("Mobile view | <a href=\"/__FriendlyUrls_SwitchView/Desktop", browser.Get("Settings.aspx").Content.ReadAsStringAsync().Result);
        }

        // BO and UserRegister rethrow with the message only; ManageUserRegistration answers it as text.
        [Fact]
        public void DataLayerErrors_ReachThePageAsMessages()
        {
            var browser = site.SignedIn();
            // A non-numeric user id raises a format error whose message reaches the caller
            // unchanged.
            var e = Assert.Throws<PageMethodException>(() => browser.Call("EmployeeRegister.aspx", "GetUserList1", new { userid = "abc" }));
            Assert.Equal("Input string was not in a correct format.", e.Message);
            // GetDataTableFromXML of an empty list gives a table without columns, which cannot be sent.
            int before = browser.Rows("EmployeeRegister.aspx", "GetUserList", new { }).Count;
            string answer = browser.Call("EmployeeRegister.aspx", "ManageUserReg", new { objUser = new { tblEmployeeList = new object[0], mode = "Insert" } });
            Assert.DoesNotContain("Success", answer);
            // The count taken before the empty insert must still hold, so the failed save added
            // nothing.
            Assert.Equal(before, browser.Rows("EmployeeRegister.aspx", "GetUserList", new { }).Count);
        }

        // DAO's connect error: the portal with a DBCon naming a server that does not answer.
        [Fact]
        public void WithoutTheDatabase_EveryPathReportsTheConnectError()
        {
            // A separate site whose database does not answer, disposed at the end of the block.
            using (var down = new PortalSiteWithoutDatabase())
            {
                var browser = new Browser(down);
                // ValidateUser, BO and UserRegister pass it on (Mono reports the innermost SqlException for the
                // sign-in); ManageServerSetting answers it as text. Settings' methods need no session.
                Assert.Throws<PageMethodException>(() => browser.SignIn(User, Password));
                Assert.Equal("Exception in Connect", Assert.Throws<PageMethodException>(() => browser.Call("Settings.aspx", "GetServerSetting", new { })).Message);
                // `ManageServerSetting` returns the error as its answer instead of throwing.
                Assert.Equal("Exception in Connect", browser.Call("Settings.aspx", "ManageServerSetting",
                    new { objUser = new { tblServerSettingList = new[] { new { Id = 0, FriendlyName = "x" } }, mode = "Insert" } }));
            }
        }
    }
}
