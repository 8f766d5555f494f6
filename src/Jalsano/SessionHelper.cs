/*
 * Keeps one SessionHelper per ASP.NET session under the key "SessionHelper" and creates it on
 * first access, so every later read in that session gets the same instance.
 */
using System.Web;

namespace Jalsano
{
    /// <summary>
    /// What the signed-in session works on; filled at session start (Global.asax).
    /// </summary>
    public class SessionHelper
    {
        public int FinancialYear { get; set; }
        public string FinYear { get; set; }
        public int SelectedBranchID { get; set; }
        public bool IsMelbeRia { get; set; }
        public AuthenticationService AuthenticationService { get; set; }

        public static SessionHelper Current
        {
            get
            {
                // This needs a request with session state: outside a request HttpContext.Current
                // is null, and this line throws.
                SessionHelper current = HttpContext.Current.Session["SessionHelper"] as SessionHelper;
                if (current == null)
                {
                    current = new SessionHelper();
                    HttpContext.Current.Session["SessionHelper"] = current;
                }
                return current;
            }
        }
    }
}
