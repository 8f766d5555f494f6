/*
 * Puts an empty License into ApplicationHelper at application start. At each session start it
 * copies the year, branch, flag and theme from appSettings into the session.
 */
using System;
using System.Configuration;
using System.Web;
using Jalsano;
using Jalsano.Framework;
using Jalsano.WebLicense;

public class Global : HttpApplication
{
    protected void Application_Start(object sender, EventArgs e)
    {
        ApplicationHelper.Current.License = new License();
    }

    protected void Session_Start(object sender, EventArgs e)
    {
        SessionHelper.Current.FinYear = ConfigurationManager.AppSettings["FinYear"];
        SessionHelper.Current.FinancialYear = Common.ConvertToInt(SessionHelper.Current.FinYear);
        SessionHelper.Current.SelectedBranchID = Common.ConvertToInt(ConfigurationManager.AppSettings["BranchID"]);
        // bool.Parse throws when IsMelbeRia is missing or is not "true" or "false" (case ignored),
        // which fails session start; FinYear and BranchID fall back to 0 instead.
        SessionHelper.Current.IsMelbeRia = bool.Parse(ConfigurationManager.AppSettings["IsMelbeRia"]);
        SessionHelper.Current.AuthenticationService = new AuthenticationService();
        Session["SelectTheme"] = ConfigurationManager.AppSettings["SelectTheme"];
    }
}
