using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Hosting;
using Xunit;

namespace BrariZo.Tests
{
    /// <summary>
    /// Serves a page holding the UltraWebGrid stand-in through Mono's System.Web in-process: a GET
    /// binds it to a list, then a postback edits a cell and deletes a row.
    /// </summary>
    public class InfragisticsGridTests
    {
        const string Page = @"<%@ Page Language=""C#"" %>
<%@ Register TagPrefix=""igtbl"" Namespace=""Infragistics.WebUI.UltraWebGrid"" Assembly=""Infragistics.WebUI.UltraWebGrid"" %>
<script runat=""server"">
public class Item { public Guid ID { get; set; } public string Name { get; set; } }
void Page_Load(object sender, EventArgs e) {
    if (!IsPostBack) {
        Grid.DataSource = new Item[] {
            new Item { ID = new Guid(""11111111-1111-1111-1111-111111111111""), Name = ""alpha"" },
            new Item { ID = new Guid(""22222222-2222-2222-2222-222222222222""), Name = ""beta"" } };
        Grid.DataBind();
    }
}
void Grid_InitializeRow(object sender, RowEventArgs e) { e.Row.Cells.FromKey(""Details"").Text = ""Edit "" + ((Item)e.Data).Name; }
void Grid_UpdateCell(object sender, CellEventArgs e) {
    Response.Write(""[update " + "\" + e.Cell.Row.Index + \" \" + e.Cell.Column.BaseColumnName + \" \" + e.Cell.Text + \" \" + e.Cell.Row.Cells.FromKey(\"ID\").Value + \"]\");" + @"
}
void Grid_DeleteRow(object sender, RowEventArgs e) {
    Response.Write(""[delete "" + e.Row.Index + "" "" + (Guid)e.Row.Cells.FromKey(""ID"").Value + ""]"");
}
</script>
<html><body><form runat=""server"">
<igtbl:UltraWebGrid ID=""Grid"" runat=""server"" OnInitializeRow=""Grid_InitializeRow"" OnUpdateCell=""Grid_UpdateCell"" OnDeleteRow=""Grid_DeleteRow"">
  <DisplayLayout AllowUpdateDefault=""Yes"" AllowDeleteDefault=""Yes"" />
  <Bands><igtbl:UltraGridBand><Columns>
    <igtbl:UltraGridColumn Key=""ID"" BaseColumnName=""ID"" Hidden=""True"" />
    <igtbl:UltraGridColumn Key=""Name"" BaseColumnName=""Name""><Header Caption=""Name"" /></igtbl:UltraGridColumn>
    <igtbl:UltraGridColumn Key=""Details"" AllowUpdate=""No"" />
  </Columns></igtbl:UltraGridBand></Bands>
</igtbl:UltraWebGrid>
</form></body></html>";

        [Fact]
        public void BoundRowsRenderAndPostbackRaisesUpdateCellAndDeleteRow()
        {
            string site = Path.Combine(Path.GetTempPath(), "igrid-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(site, "bin"));
            try
            {
                File.WriteAllText(Path.Combine(site, "Grid.aspx"), Page);
                foreach (Type t in new[] { typeof(PageHost), typeof(Infragistics.WebUI.UltraWebGrid.UltraWebGrid), typeof(Infragistics.WebUI.Shared.KeyedObjectBase) })
                    File.Copy(t.Assembly.Location, Path.Combine(site, "bin", Path.GetFileName(t.Assembly.Location)));
                PageHost host = (PageHost)ApplicationHost.CreateApplicationHost(typeof(PageHost), "/", site);

                string first = host.Request("Grid.aspx", null);
                Assert.Contains("Edit alpha", first);
                Assert.Contains("value=\"beta\"", first);

                // Post the page back with the second row's name edited and a delete of the first row.
                StringBuilder post = new StringBuilder();
                foreach (Match m in Regex.Matches(first, "<input type=\"hidden\" name=\"([^\"]+)\"[^>]*value=\"([^\"]*)\""))
                    if (m.Groups[1].Value != "__EVENTTARGET" && m.Groups[1].Value != "__EVENTARGUMENT")
                        post.Append(HttpUtility.UrlEncode(m.Groups[1].Value)).Append('=').Append(HttpUtility.UrlEncode(HttpUtility.HtmlDecode(m.Groups[2].Value))).Append('&');
                foreach (Match m in Regex.Matches(first, "<input name=\"([^\"]+)\" type=\"text\" value=\"([^\"]*)\""))
                    post.Append(HttpUtility.UrlEncode(m.Groups[1].Value)).Append('=').Append(m.Groups[2].Value == "beta" ? "gamma" : m.Groups[2].Value).Append('&');
                post.Append("__EVENTTARGET=Grid&__EVENTARGUMENT=Delete%3A0");

                string second = host.Request("Grid.aspx", post.ToString());
                Assert.Contains("[update 1 Name gamma 22222222-2222-2222-2222-222222222222]", second);
                Assert.Contains("[delete 0 11111111-1111-1111-1111-111111111111]", second);
                Assert.DoesNotContain("Edit alpha", second);
            }
            finally
            {
                Directory.Delete(site, true);
            }
        }
    }

    /// <summary>Runs requests in the ASP.NET application domain; a non-null body makes a form POST.</summary>
    public class PageHost : MarshalByRefObject
    {
        public string Request(string page, string body)
        {
            StringWriter output = new StringWriter();
            HttpRuntime.ProcessRequest(new FormRequest(page, output, body));
            return output.ToString();
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }

        class FormRequest : SimpleWorkerRequest
        {
            readonly byte[] body;

            public FormRequest(string page, TextWriter output, string body) : base(page, null, output)
            {
                this.body = body == null ? null : Encoding.ASCII.GetBytes(body);
            }

            public override string GetHttpVerbName() { return body == null ? "GET" : "POST"; }
            public override byte[] GetPreloadedEntityBody() { return body; }
            public override bool IsEntireEntityBodyIsPreloaded() { return true; }

            public override string GetKnownRequestHeader(int index)
            {
                if (body != null && index == HeaderContentType)
                    return "application/x-www-form-urlencoded";
                if (body != null && index == HeaderContentLength)
                    return body.Length.ToString();
                return base.GetKnownRequestHeader(index);
            }
        }
    }
}
