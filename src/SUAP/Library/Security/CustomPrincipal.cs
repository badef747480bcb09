/*
 * Defines a principal that carries a user id, a user name and a role list on top of IPrincipal.
 * The full constructor wraps the name in a GenericIdentity, and IsInRole compares roles without
 * regard to case by lowercasing both sides.
 */
using System;
using System.Linq;
using System.Security.Principal;

namespace SUAP.Library.Security
{
    interface ICustomPrincipal : IPrincipal
    {
        string[] Roles { get; }
        int UserId { get; set; }
        string UserName { get; set; }

    }

    public class CustomPrincipal : ICustomPrincipal
    {
        public IIdentity Identity { get; private set; }

        public bool IsInRole(string role) { return Roles.Any(r => r.ToLower() == role.ToLower()); }

        public string[] Roles { get; private set; }

        public CustomPrincipal() { }
        /// <summary>
        /// Because of params, callers can pass zero or more roles. With none, Roles is an empty
        /// array and IsInRole returns false.
        /// </summary>
        public CustomPrincipal(string userName, int id, params string[] roles)
        {
            this.UserName = userName;
            this.Identity = new GenericIdentity(userName);
            this.Roles = roles;
            this.UserId = id;
        }

        public int UserId { get; set; }

        public string UserName { get; set; }
    }
}
