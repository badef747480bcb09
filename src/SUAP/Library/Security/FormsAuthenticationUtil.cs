/*
 * Builds and issues forms-authentication cookies that carry a caller-supplied user data string,
 * and later turns that string into roles. The public SetAuthCookie and RedirectFromLoginPage
 * overloads all lead to SetAuthCookieMain, which gets a ticket from CreateAuthenticationTicket,
 * encrypts it and writes it out. The redirect variant then sends the browser to
 * FormsAuthentication's return URL. The ticket lifetime comes from GetCookieTimeoutValue.
 * AttachRolesToUser, called after authentication, replaces the current user with a
 * GenericPrincipal whose roles are the user data split on commas.
 */
using System;
using System.Security.Principal;
using System.Web;
using System.Web.Security;
using System.Security;
using System.Xml;

namespace SUAP.Library.Security
{
    public class FormsAuthenticationUtil
    {
        private FormsAuthenticationUtil()
        {

        }

        private static void RedirectFromLoginPageMain(string userName, string commaSeperatedRoles, bool createPersistentCookie, string strCookiePath)
        {
            SetAuthCookieMain(userName, commaSeperatedRoles, createPersistentCookie, strCookiePath);
            HttpContext.Current.Response.Redirect(FormsAuthentication.GetRedirectUrl(userName, createPersistentCookie));
        }

        public static void RedirectFromLoginPage(string userName, string commaSeperatedRoles, bool createPersistentCookie, string strCookiePath)
        {
            RedirectFromLoginPageMain(userName, commaSeperatedRoles, createPersistentCookie, strCookiePath);
        }


        public static void RedirectFromLoginPage(string userName, string userData, bool createPersistentCookie)
        {
            RedirectFromLoginPageMain(userName, userData, createPersistentCookie, null);
        }

        public static FormsAuthenticationTicket CreateAuthenticationTicket(string userName, string userData, bool createPersistentCookie, string strCookiePath)
        {
            // A null path falls back to the FormsCookiePath from configuration.
            string cookiePath = (strCookiePath == null) ? FormsAuthentication.FormsCookiePath : strCookiePath;
            int cookieTimeout = GetCookieTimeoutValue();

            // Version 1, issued now and expiring after the timeout. For example, a timeout of 30
            // gives an expiry 30 minutes after issue.
            FormsAuthenticationTicket authTicket = new FormsAuthenticationTicket(
                    1,
                    userName,
                    DateTime.Now,
                    DateTime.Now.AddMinutes(cookieTimeout),
                    createPersistentCookie,
                    userData,
                    cookiePath
                    );

            return authTicket;
        }

        /// <summary>
        /// Reads web.config as plain XML on every call and defaults to 30 minutes when the forms
        /// element or its timeout attribute is missing. int.Parse throws if the attribute is not an
        /// integer.
        /// </summary>
        private static int GetCookieTimeoutValue()
        {
            int cookieTimeout = 30;

            XmlDocument doc = new XmlDocument();
            // With a null resolver, the loader does not fetch external resources that the XML
            // refers to.
            doc.XmlResolver = null;
            doc.Load(HttpContext.Current.Server.MapPath("~\\web.config"));
            XmlNode node = doc.SelectSingleNode("/configuration/system.web/authentication/forms");

            if (node != null && node.Attributes["timeout"] != null)
            {
                cookieTimeout = int.Parse(node.Attributes["timeout"].Value);
            }
            return cookieTimeout;
        }

        public static void SetAuthCookie(string userName, string userData, bool createPersistentCookie)
        {
            SetAuthCookieMain(userName, userData, createPersistentCookie, null);
        }

        public static void SetAuthCookie(string userName, string commaSeperatedRoles, bool createPersistentCookie, string strCookiePath)
        {
            SetAuthCookieMain(userName, commaSeperatedRoles, createPersistentCookie, strCookiePath);
        }

        private static void SetAuthCookieMain(string userName, string commaSeperatedRoles, bool createPersistentCookie, string strCookiePath)
        {
            FormsAuthenticationTicket authTicket = CreateAuthenticationTicket(userName, commaSeperatedRoles, createPersistentCookie, strCookiePath);

            String cookieStr = FormsAuthentication.Encrypt(authTicket);

            // Without cookie support, the encrypted ticket string itself is passed as the user
            // name. AttachRolesToUser undoes this by decrypting Ticket.Name.
            if (!FormsAuthentication.CookiesSupported)
            {
                FormsAuthentication.SetAuthCookie(cookieStr, createPersistentCookie, authTicket.CookiePath);
            }
            else
            {
                HttpCookie userAuthCookie = new HttpCookie(FormsAuthentication.FormsCookieName, cookieStr);
                // Only persistent tickets get an Expires value. Otherwise this is a session cookie
                // that lasts until the browser closes.
                if (authTicket.IsPersistent) userAuthCookie.Expires = authTicket.Expiration;
                userAuthCookie.Path = authTicket.CookiePath;
                HttpContext.Current.Response.Cookies.Add(userAuthCookie);
            }
        }

        /// <summary>
        /// Does nothing for an anonymous user, a non-forms identity or empty user data. In those
        /// cases the existing principal is kept.
        /// </summary>
        public static void AttachRolesToUser()
        {
            if (HttpContext.Current.User != null)
            {
                if (HttpContext.Current.User.Identity.IsAuthenticated)
                {
                    if (HttpContext.Current.User.Identity is FormsIdentity)
                    {
                        FormsIdentity formsIdentity = (FormsIdentity)HttpContext.Current.User.Identity;
                        FormsAuthenticationTicket userAuthTicket = formsIdentity.Ticket;

                        if (!FormsAuthentication.CookiesSupported)
                        {
                            userAuthTicket = FormsAuthentication.Decrypt(formsIdentity.Ticket.Name);
                        }

                        if (!String.IsNullOrEmpty(userAuthTicket.UserData))
                        {
                            string roles = userAuthTicket.UserData;
                            // "Admin,Editor" becomes ["Admin", "Editor"]. No trimming happens, so
                            // "Admin, Editor" yields " Editor" with a leading space.
                            string[] rolesArray = roles.Split(',');
                            HttpContext.Current.User = new GenericPrincipal(formsIdentity, rolesArray);
                        }
                    }
                }
            }
        }
    }
}
