/*
 * A SharePoint web part that stores a set of shared settings: a config template choice, a config
 * URL, an auth key, a list name, and location, label, value and color field names. It hands those
 * settings to the page. CreateChildControls adds script tags for jQuery and an external map API
 * built from the auth key, then loads the user control, then adds seven hidden fields with fixed
 * IDs. OnPreRender finds those fields by ID and writes the current property values into them, so
 * the IDs in both methods must match.
 */
using System.ComponentModel;
using System;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI;
namespace XmlMap.XmlMap
{

    /// <summary>
    /// ToolboxItem(false) keeps this part out of the designer toolbox.
    /// </summary>
    [ToolboxItemAttribute(false)]
    public class XmlMap : WebPart
    {
        /// <summary>
        /// OnPreRender sends the chosen member to the page by name, for example
        /// "ClusteredPointsTemplate", not as a number.
        /// </summary>
        public enum FileEnum
        {
            PointsTemplate, ClusteredPointsTemplate, PointsChoroplethTemplate, Custom
        }

        /// <summary>
        /// Page.LoadControl resolves this app-relative path in CreateChildControls.
        /// </summary>
        private const string _ascxPath = @"~/_CONTROLTEMPLATES/XmlMap/XmlMap/XmlMapUserControl.ascx";

        /// <summary>
        /// Until the part is configured, XmlFile holds the first member, PointsTemplate, and the
        /// string fields hold null.
        /// </summary>
        FileEnum XmlFile;
        string webPartProperties;
        string webPartListName;
        string webPartLocations;
        string webPartLables;
        string webPartValues;
        string webPartColors;

        /// <summary>
        /// Shared personalization stores one value for all users, and WebBrowsable shows it in the
        /// tool pane under the given category.
        /// </summary>
        [Personalizable(PersonalizationScope.Shared)]
        [WebBrowsable(true)]
        [WebDisplayName("CMaps XML Config File")]
        [WebDescription("CMaps XML Config File")]
        [Category("CMaps Analytics Properties")]
        public FileEnum XMLFile
        {
            get { return XmlFile; }
            set { XmlFile = value; }
        }

        [Personalizable(PersonalizationScope.Shared)]
        [WebBrowsable(true)]
        [WebDisplayName("URL for CMaps XML Configuration")]
        [WebDescription("URL for CMaps XML Configuration")]
        [Category("CMaps Analytics Properties")]
        public string XMLUrl
        {
            get { return webPartProperties; }
            set { webPartProperties = value; }
        }


        /// <summary>
        /// CreateChildControls builds the map script URL from this key.
        /// </summary>
        [Personalizable(PersonalizationScope.Shared)]
        [WebBrowsable(true)]
        [WebDisplayName("Authentication Key for the map")]
        [WebDescription("Authentication Key for the map")]
        [Category("CMaps Analytics Properties")]
        public string AuthKey { get; set; }

        [Personalizable(PersonalizationScope.Shared)]
        [WebBrowsable(true)]
        [WebDisplayName("SharePoint List Name")]
        [WebDescription("SharePoint List Name")]
        [Category("CMaps Analytics Properties")]
        public string ListName
        {
            get { return webPartListName; }
            set { webPartListName = value; }
        }

        [Personalizable(PersonalizationScope.Shared)]
        [WebBrowsable(true)]
        [WebDisplayName("Locations: Address / Lat,Long / Region Names")]
        [WebDescription("Locations: Address / Lat,Long / Region Names")]
        [Category("CMaps Analytics Properties")]
        public string Location
        {
            get { return webPartLocations; }
            set { webPartLocations = value; }
        }

        [Personalizable(PersonalizationScope.Shared)]
        [WebBrowsable(true)]
        [WebDisplayName("Map InfoWindow Labels")]
        [WebDescription("Map InfoWindow Labels")]
        [Category("CMaps Analytics Properties")]
        public string LablesFiled
        {
            get { return webPartLables; }
            set { webPartLables = value; }
        }

        [Personalizable(PersonalizationScope.Shared)]
        [WebBrowsable(true)]
        [WebDisplayName("Value")]
        [WebDescription("Value")]
        [Category("CMaps Analytics Properties")]
        public string ValueField
        {
            get { return webPartValues; }
            set { webPartValues = value; }
        }

        [Personalizable(PersonalizationScope.Shared)]
        [WebBrowsable(true)]
        [WebDisplayName("Colors (Optional)")]
        [WebDescription("Colors (Optional)")]
        [Category("CMaps Analytics Properties")]
        public string Colors
        {
            get { return webPartColors; }
            set { webPartColors = value; }
        }
            
  
        
        
        protected override void CreateChildControls()
        {

            // The protocol-relative URL loads the script over the same scheme as the page.
            var script = @"<script type='text/javascript' src='//ajax.googleapis.com/ajax/libs/jquery/2.1.0/jquery.min.js'></script>";
            Controls.Add(new LiteralControl(script));

         // A null key becomes empty. The key is URL-escaped and then attribute-encoded, so "a b&c"
         // becomes "a%20b%26c". The literal "&amp;" is the encoded query separator inside the src
         // attribute.
         script = string.Format(@"<script src='//api.cmapsanalytics.net/mapview?version=1.2&amp;authkey={0}' type='text/javascript'></script>", HttpUtility.HtmlAttributeEncode(Uri.EscapeDataString(AuthKey ?? string.Empty)));
           Controls.Add(new LiteralControl(script));


            //Loading the User Control
            Control c = Page.LoadControl(_ascxPath);
            // Controls render in the order they are added, so both scripts come before the user
            // control's markup.
            Controls.Add(c);
            // OnPreRender looks up these exact ID strings, including "hcnLocations", and casts
            // each result. If an ID is renamed on only one side, FindControl returns null and the
            // assignment throws.
            Controls.Add(new HiddenField { ID = "hiddenWebPartProperties" });
            Controls.Add(new HiddenField { ID = "hdnListName" });
            Controls.Add(new HiddenField { ID = "hdnLables" });
            Controls.Add(new HiddenField { ID = "hdnValues" });
            Controls.Add(new HiddenField { ID = "hcnLocations" });
            Controls.Add(new HiddenField { ID = "hdnColor" });
            Controls.Add(new HiddenField { ID = "hdnFileEnum" });
        }

        protected override void OnPreRender(EventArgs e)
        {
            // The values are written here on every request, after event handling, so the current
            // property values are the ones rendered. A null property gives an empty field value.
            base.OnPreRender(e);

            ((HiddenField)this.FindControl("hiddenWebPartProperties")).Value = this.XMLUrl;
            ((HiddenField)this.FindControl("hdnListName")).Value = this.ListName;
            ((HiddenField)this.FindControl("hdnLables")).Value = this.LablesFiled;
            ((HiddenField)this.FindControl("hdnValues")).Value = this.ValueField;
            ((HiddenField)this.FindControl("hcnLocations")).Value = this.Location;
            ((HiddenField)this.FindControl("hdnColor")).Value = this.Colors;
            ((HiddenField)this.FindControl("hdnFileEnum")).Value = this.XMLFile.ToString();
        }
        /// <summary>
        /// This override only calls the base rendering.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);
        }
      
    }
}
