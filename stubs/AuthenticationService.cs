// Stand-in for the sign-in service: sign-in is not rebuilt here. It reports the user named by the
// appSettings "UserID" and "IsSuperAdmin" as signed in.
using System.Configuration;

namespace Jalsano
{
    public class AuthenticationService
    {
        public AuthenticatedUser AuthenticatedUser
        {
            get
            {
                AuthenticatedUser user = new AuthenticatedUser();
                user.UserID = int.Parse(ConfigurationManager.AppSettings["UserID"]);
                user.IsSuperAdmin = bool.Parse(ConfigurationManager.AppSettings["IsSuperAdmin"]);
                return user;
            }
        }
    }

    public class AuthenticatedUser
    {
        public int UserID { get; set; }
        public bool IsSuperAdmin { get; set; }
    }
}
