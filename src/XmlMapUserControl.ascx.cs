/*
 * Code-behind for the user control the web part loads; Page_Load does nothing.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
namespace XmlMap.XmlMap
{
    public partial class XmlMapUserControl : UserControl
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
