/*
 * Exercises the running site and its database end to end. A static constructor seeds one user of
 * each type 0 to 2 plus related rows, Sql runs single statements against the configured
 * connection, and Login replays the login form over one shared HttpClient. The theories check the
 * redirect, auth cookie lifetime and welcome page for each user type, and the message for each bad
 * input; the facts call Utils and CustomPrincipal directly against the same seeded data.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Odbc;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Web.Configuration;
using SUAP.Library.Security;
using Xunit;

namespace SUAP
{
    // Runs against the site that ./start serves and the database of its web.config.
    public class SiteTests
    {
        const string Site = "http://127.0.0.1:8080/";
        /// <summary>
        /// Redirects are off so the 302 and its Location can be asserted; cookies are off so the
        /// shared client carries no session between tests, and a cookie is sent by hand when
        /// needed.
        /// </summary>
        static readonly HttpClient Client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false });

        /// <summary>
        /// Runs once before the first test; the deletes come first so a rerun does not add
        /// duplicate rows.
        /// </summary>
        static SiteTests()
        {
            Sql("DELETE FROM tab_utente WHERE user_name LIKE 'prova%'");
            Sql("DELETE FROM tab_anagrafica WHERE user_name = 'prova0'");
            Sql("DELETE FROM tab_modalita_servizi WHERE gestore_name = 'prova1'");
            Sql("INSERT INTO tab_utente (user_name, user_password, user_email, user_type) VALUES " +
                "('prova0', MD5('segreta'), 'prova0@example.com', 0), ('prova1', MD5('segreta'), 'prova1@example.com', 1), ('prova2', MD5('segreta'), 'prova2@example.com', 2)");
            Sql("INSERT INTO tab_anagrafica (user_name) VALUES ('prova0')");
            Sql("INSERT INTO tab_modalita_servizi (Comune, gestore_name) VALUES ('Lecce', 'prova1')");
        }

        /// <summary>
        /// Each call opens its own connection and returns the first column of the first row, or
        /// null when the statement yields no rows.
        /// </summary>
        static object Sql(string sqlString)
        {
            using (OdbcConnection conn = new OdbcConnection(ConfigurationManager.ConnectionStrings["MySQL"].ConnectionString))
            {
                conn.Open();
                return new OdbcCommand(sqlString, conn).ExecuteScalar();
            }
        }

        static HttpResponseMessage Login(string userName, string password)
        {
            string page = Client.GetStringAsync(Site + "Default.aspx").Result;
            Dictionary<string, string> form = new Dictionary<string, string>();
            // Posts back every input of the page, hidden WebForms state included; names are
            // matched by their ending so any prefix on the rendered name is ignored, and values
            // are HTML-decoded because they were encoded inside the attribute.
            foreach (Match input in Regex.Matches(page, "<input[^>]*>"))
            {
                string name = Regex.Match(input.Value, "name=\"([^\"]*)\"").Groups[1].Value;
                form[name] = name.EndsWith("txtUserName") ? userName : name.EndsWith("txtPassword") ? password
                    : WebUtility.HtmlDecode(Regex.Match(input.Value, "value=\"([^\"]*)\"").Groups[1].Value);
            }
            return Client.PostAsync(Site + "Default.aspx", new FormUrlEncodedContent(form)).Result;
        }

        [Theory]
        [InlineData(0, "/AdminMainPage.aspx")]
        [InlineData(1, "/GestoreMainPage.aspx")]
        [InlineData(2, "/ConsorzioMainPage.aspx")]
        public void LoginRedirectsEachUserTypeToItsMainPage(int userType, string mainPage)
        {
            HttpResponseMessage response = Login("prova" + userType, "segreta");

            Assert.Equal(HttpStatusCode.Found, response.StatusCode);
            Assert.Equal(mainPage, response.Headers.Location.OriginalString);
            string cookie = response.Headers.GetValues("Set-Cookie").Single(c => c.Contains("AUTH="));
            TimeSpan timeout = ((AuthenticationSection)ConfigurationManager.GetSection("system.web/authentication")).Forms.Timeout;
            TimeSpan expiresIn = DateTime.Parse(Regex.Match(cookie, "expires=([^;]*)").Groups[1].Value).ToUniversalTime() - DateTime.UtcNow;
            // The cookie must be freshly issued: with a 30-minute timeout, expiresIn has to fall
            // between 29 and 30 minutes.
            Assert.InRange(expiresIn, timeout - TimeSpan.FromMinutes(1), timeout);

            // Substring(1) drops the leading slash, as Site already ends with one.
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, Site + mainPage.Substring(1));
            // Only the name=value part before the first ';' is sent back.
            request.Headers.Add("Cookie", cookie.Split(';')[0]);
            Assert.Contains("Benvenuto prova" + userType, Client.SendAsync(request).Result.Content.ReadAsStringAsync().Result);
        }

        [Theory]
        [InlineData("", "segreta", "Immettere il nome utente!")]
        [InlineData("prova0", "", "Immettere la password!")]
        [InlineData("nessuno", "segreta", "Nome utente o password non valida!")]
        [InlineData("prova0", "sbagliata", "Nome utente o password non valida!")]
        public void LoginErrorsShowTheirMessage(string userName, string password, string message)
        {
            HttpResponseMessage response = Login(userName, password);

            // A failed login answers 200 with the form rendered again, not a redirect.
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Contains("<span id=\"ctl00_lblError\">" + message + "</span>", response.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void UtilsQueriesTheDatabase()
        {
            Assert.Equal("ok", Utils.VerifiyDatabaseConnection());
            Assert.Equal(1, Utils.CheckIfUserNameExists("prova0"));
            Assert.Equal(0, Utils.CheckIfUserNameExists("nessuno"));
            Assert.Equal(1, Utils.CheckIfUserNameExistsAnagrafica("prova0"));
            // prova1 exists in tab_utente but was given no tab_anagrafica row.
            Assert.Equal(0, Utils.CheckIfUserNameExistsAnagrafica("prova1"));
            Assert.Equal(1, Utils.CheckIfComuneExistsModalitaServizi("prova1", "Lecce"));
            Assert.Equal(0, Utils.CheckIfComuneExistsModalitaServizi("prova1", "Bari"));
            // The stored value was written with the database's MD5, so encodePass must produce the
            // same string.
            Assert.Equal(Sql("SELECT user_password FROM tab_utente WHERE user_name = 'prova0'"), Utils.encodePass("segreta"));
        }

        [Fact]
        public void CustomPrincipalMatchesRolesWhateverTheirCase()
        {
            CustomPrincipal principal = new CustomPrincipal("prova0", 1, "Amministratore");

            // The role was given capitalised, so this passes only if the check ignores case.
            Assert.True(principal.IsInRole("amministratore"));
            Assert.False(principal.IsInRole("gestore"));
        }
    }
}
