/*
 * Runs Default.aspx inside a separate ASP.NET application domain and checks the HTML it renders.
 * XmlMapPageTests builds that site once, then sends each request through the SiteHost proxy.
 * SiteHost wraps every call in a FormRequest, which is a GET when no form is given and a
 * url-encoded POST otherwise. The helpers below read the values of hidden inputs back out of the
 * markup with regular expressions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Hosting;
using Xunit;

namespace XmlMap.Tests
{
    /// <summary>
    /// Serves the stand-in page (stubs/site/Default.aspx) in its own ASP.NET application domain,
    /// with XmlMap.dll and this assembly in the site's bin.
    /// </summary>
    public class SiteHost : MarshalByRefObject
    {
        /// <summary>
        /// Processes one request synchronously inside the hosted domain and returns everything the
        /// page wrote. A null form makes the request a GET, and any other string makes it a POST.
        /// </summary>
        public string Request(string query, string form)
        {
            var writer = new StringWriter();
            HttpRuntime.ProcessRequest(new FormRequest(query, form, writer));
            return writer.ToString();
        }

        class FormRequest : SimpleWorkerRequest
        {
            private readonly byte[] body;

            public FormRequest(string query, string form, TextWriter output)
                : base("Default.aspx", query, output)
            {
                // A null body is the single switch that the verb, header and body overrides below
                // all test.
                this.body = form == null ? null : Encoding.UTF8.GetBytes(form);
            }

            public override string GetHttpVerbName()
            {
                return this.body == null ? "GET" : "POST";
            }

            /// <summary>
            /// The content type and length headers are supplied only for a POST, so ASP.NET parses
            /// the body as form fields. Every other header falls back to the base request.
            /// </summary>
            public override string GetKnownRequestHeader(int index)
            {
                if (this.body != null && index == HeaderContentType)
                {
                    return "application/x-www-form-urlencoded";
                }
                if (this.body != null && index == HeaderContentLength)
                {
                    return this.body.Length.ToString();
                }
                return base.GetKnownRequestHeader(index);
            }

            public override byte[] GetPreloadedEntityBody()
            {
                return this.body;
            }

            /// <summary>
            /// Reporting the whole body as preloaded keeps the runtime from asking for any bytes
            /// beyond GetPreloadedEntityBody.
            /// </summary>
            public override bool IsEntireEntityBodyIsPreloaded()
            {
                return this.body != null;
            }
        }
    }

    public class XmlMapPageTests
    {
        /// <summary>
        /// The static initializer runs once per test class, so all the facts share one hosted
        /// application and its state.
        /// </summary>
        private static readonly SiteHost Site = StartSite();

        private static SiteHost StartSite()
        {
            var output = AppDomain.CurrentDomain.BaseDirectory;
            var site = Path.Combine(output, "site");
            // ASP.NET loads assemblies from the site's bin. SiteHost's own assembly must also be
            // there so CreateApplicationHost can create the proxy in the new domain. Passing true
            // to File.Copy overwrites copies left by earlier runs.
            Directory.CreateDirectory(Path.Combine(site, "bin"));
            foreach (var dll in new[] { "XmlMap.dll", typeof(SiteHost).Assembly.GetName().Name + ".dll" })
            {
                File.Copy(Path.Combine(output, dll), Path.Combine(site, "bin", dll), true);
            }
            return (SiteHost)ApplicationHost.CreateApplicationHost(typeof(SiteHost), "/", site);
        }

        private static string Query(params string[] pairs)
        {
            // Arguments alternate between name and value, and only values are encoded. Integer
            // division drops an unpaired last name, so ("A", "x y", "B") gives "A=x+y".
            return string.Join("&", Enumerable.Range(0, pairs.Length / 2)
                .Select(i => pairs[2 * i] + "=" + HttpUtility.UrlEncode(pairs[2 * i + 1])));
        }

        private static IEnumerable<Match> Inputs(string html)
        {
            return Regex.Matches(html, "<input [^>]*>").Cast<Match>();
        }

        private static string Attribute(Match input, string name)
        {
            // Matches only double-quoted attributes preceded by a space. A missing attribute
            // yields an empty string instead of an error.
            var value = Regex.Match(input.Value, " " + name + "=\"([^\"]*)\"");
            return value.Success ? HttpUtility.HtmlDecode(value.Groups[1].Value) : string.Empty;
        }

        private static string Field(string html, string id)
        {
            // ASP.NET prefixes client ids with container names, so inputs are matched by the "_id"
            // suffix. Single fails the test if no input matches or more than one does.
            return Attribute(Inputs(html).Single(i => Attribute(i, "id").EndsWith("_" + id)), "value");
        }

        [Fact]
        public void ShowsTheMapWithTheEditorsSettings()
        {
            var html = Site.Request(Query(
                "XMLFile", "ClusteredPointsTemplate", "XMLUrl", "/maps/stores.xml", "AuthKey", "a&b' c",
                "ListName", "Stores", "Location", "Address", "LablesFiled", "Title", "ValueField", "Sales",
                "Colors", "#ff0000,#00ff00"), null);

            // The map script must come after the jQuery script. Its key must appear URL-encoded,
            // with the query's & written as &amp;.
            var jquery = html.IndexOf("src='//ajax.googleapis.com/ajax/libs/jquery/2.1.0/jquery.min.js'");
            var map = html.IndexOf("<script src='//api.cmapsanalytics.net/mapview?version=1.2&amp;authkey=a%26b%27%20c' ");
            Assert.True(jquery >= 0 && map > jquery, html);
            Assert.Equal("/maps/stores.xml", Field(html, "hiddenWebPartProperties"));
            Assert.Equal("Stores", Field(html, "hdnListName"));
            Assert.Equal("Title", Field(html, "hdnLables"));
            Assert.Equal("Sales", Field(html, "hdnValues"));
            Assert.Equal("Address", Field(html, "hcnLocations"));
            Assert.Equal("#ff0000,#00ff00", Field(html, "hdnColor"));
            Assert.Equal("ClusteredPointsTemplate", Field(html, "hdnFileEnum"));
        }

        [Fact]
        public void NoSettingsGiveAnEmptyKeyEmptyFieldsAndTheFirstFile()
        {
            var html = Site.Request(string.Empty, null);

            Assert.Contains("mapview?version=1.2&amp;authkey=' ", html);
            foreach (var id in new[] { "hiddenWebPartProperties", "hdnListName", "hdnLables", "hdnValues", "hcnLocations", "hdnColor" })
            {
                Assert.Equal(string.Empty, Field(html, id));
            }
            Assert.Equal("PointsTemplate", Field(html, "hdnFileEnum"));
        }

        [Fact]
        public void EditsAppliedDuringAPostbackShowInThatRequest()
        {
            var first = Site.Request(Query("ListName", "Stores", "XMLFile", "Custom"), null);
            // Sends back every input of the first page, view state included, so the second request
            // is a real postback.
            var form = string.Join("&", Inputs(first).Select(i =>
                HttpUtility.UrlEncode(Attribute(i, "name")) + "=" + HttpUtility.UrlEncode(Attribute(i, "value"))));

            // The query changes ListName between the two requests, so the assertions show the page
            // uses the new value and not one restored from view state.
            var html = Site.Request(Query("ListName", "Offices", "XMLFile", "Custom"), form);

            Assert.Contains("__VIEWSTATE", form);
            Assert.Equal("Offices", Field(html, "hdnListName"));
            Assert.Equal("Custom", Field(html, "hdnFileEnum"));
        }
    }
}
