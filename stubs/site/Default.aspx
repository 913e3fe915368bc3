<%--
    Stand-in for SharePoint's web part page, which can't be had here: it creates the XmlMap web
    part and, like the tool pane, sets each WebBrowsable property named in the query string.
--%>
<%@ Page Language="C#" %>
<%@ Import Namespace="System.ComponentModel" %>
<%@ Import Namespace="System.Web.UI.WebControls.WebParts" %>
<script runat="server">
    // Mono's WebPart.Direction throws NotImplementedException, and Panel's rendering reads it.
    class HostedXmlMap : global::XmlMap.XmlMap.XmlMap
    {
        public override ContentDirection Direction
        {
            get { return ContentDirection.NotSet; }
            set { }
        }
    }

    HostedXmlMap part;

    protected void Page_Init(object sender, EventArgs e)
    {
        this.part = new HostedXmlMap();
        this.form.Controls.Add(this.part);
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        var properties = TypeDescriptor.GetProperties(this.part, new Attribute[] { WebBrowsableAttribute.Yes });
        foreach (string key in Request.QueryString)
        {
            PropertyDescriptor property = properties[key];
            if (property != null)
            {
                property.SetValue(this.part, property.Converter.ConvertFromString(Request.QueryString[key]));
            }
        }
    }
</script>
<html>
<body>
    <form id="form" runat="server">
    </form>
</body>
</html>
