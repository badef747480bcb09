/*
 * Holds one user's id, name, email and numeric type, all set by the constructor and still
 * changeable afterwards through public setters.
 */
using System;

namespace SUAP.Library.Security
{
    public class UserObj
    {
        public UserObj(int id, string name, string email, int type)
        {
            this.UserId = id;
            this.UserName = name;
            this.UserEmail = email;
            this.UserType = type;
        }

        public int UserId { get; set; }

        public string UserName { get; set; }

        public string UserEmail { get; set; }

        public int UserType { get; set; }
    }
}
