/*
 * Keeps the panel header in ViewState across postbacks; when unset, it reads as an empty string.
 */
using System;
using System.Web.UI;

public partial class Site : MasterPage
{
    public string PanelHeader
    {
        get { return Convert.ToString(ViewState["PanelHeader"]); }
        set { ViewState["PanelHeader"] = value; }
    }
}
