/*
 * Renders controls straight to HTML, with no request involved, and checks the markup and script
 * they emit. The grid test binds a DataTable to formatted, link and attachment columns. It then
 * checks that ToString decrypts and deserializes back into the same column subtypes. The second
 * test covers an empty tree's root and script setup, a select's options and value, and a date
 * picker's formatted value.
 */
using System;
using System.Data;
using System.Web.UI.WebControls;
using Xunit;

namespace altaTec.Web.HtmlControls.Tests
{
    public class RenderTests
    {
        [Fact]
        public void GridRendersLinkAndFileColumns()
        {
            eGridView grid = new eGridView("grid4");
            grid.PrimaryKey = "id";
            // Format "0.00" turns 2.5 into "2.50".
            grid.AddColumn("Amount", "amount", 60, DbType.Decimal, "0.00");
            // Row 5 shows its name and row 6, whose name is empty, is expected to show "-". Both
            // call openRow with the row's id.
            grid.AddLinkColumn("Open", "id", "name", "openRow", "-", 80);
            // "a.txt|b.txt" holds two files. With HideFileName set, the test expects the second
            // file to link to upload/b.txt under a numbered attachment label instead of its name.
            grid.AddFileUpload2Column("Files", "files", "upload", 100).HideFileName = true;
            DataTable table = new DataTable();
            table.Columns.Add("id", typeof(int));
            table.Columns.Add("name", typeof(string));
            table.Columns.Add("amount", typeof(decimal));
            table.Columns.Add("files", typeof(string));
            table.Rows.Add(5, "Five", 2.5m, "a.txt|b.txt");
            table.Rows.Add(6, "", 1m, "");
            grid.DataSource = table;

            string html = grid.GetHTML();
            Assert.Contains("grid4.renderTo='grid4';", html);
            Assert.Contains(">2.50<", html);
            Assert.Contains("onclick=\"openRow('5')\">Five</span>", html);
            Assert.Contains("onclick=\"openRow('6')\">-</span>", html);
            Assert.Contains("_showFile('upload/b.txt')", html);
            Assert.Contains(">附件2</span>", html);

            // ToString yields encrypted JSON, and decrypting and deserializing it must restore
            // each column's subtype and fields.
            eGridView back = (eGridView)altaTec.Json.Serialization.Deserialize(new altaTec.Security.eDESCryptography().Decrypt(grid.ToString()), typeof(eGridView));
            Assert.IsType<eGridViewLinkField>(back.Columns[1]);
            Assert.Equal("upload", ((eGridViewFileUpload2Field)back.Columns[2]).UploadPath);
        }

        [Fact]
        public void TreeSelectAndDatePickerRender()
        {
            eTreeView tree = new eTreeView("tree2");
            tree.RootNodeText = "All";
            string html = tree.Render();
            Assert.Contains("<span id='tree2_root' nodekey='root'", html);
            Assert.Contains("tree2.rootKey = 'root';", html);
            // The tree's images come from the image handler by name.
            Assert.Contains("tree2.treeViewImageList[1].src='-eImageHandler.ashx?name=img_minus';", html);
            Assert.Contains("tree2.load();", html);

            eSelect select = new eSelect("sel1");
            select.Items.Add(new ListItem("One", "1"));
            select.Items.Add(new ListItem("Two", "2"));
            select.Value = "2";
            html = select.Render();
            // Options are written as object literals in single quotes, and the value as a
            // double-quoted string.
            Assert.Contains("sel1.options = [{'text':'One','value':'1'},{'text':'Two','value':'2'}];", html);
            Assert.Contains("sel1.value =\"2\";", html);
            select.Items.Add(new ListItem("Tom's", "3"));
            Assert.Contains("{'text':'Tom\\u0027s','value':'3'}", select.Render());

            eDatePicker picker = new eDatePicker("txtDate");
            picker.DateFormat = "yyyy-MM-dd";
            picker.Value = new DateTime(2026, 3, 4);
            html = picker.GetHTML();
            // The value follows DateFormat, so 4 March 2026 becomes "2026-03-04".
            Assert.Contains("value=\"2026-03-04\"", html);
            Assert.Contains("onclick=\"showCal(txtDate)\"", html);
        }
    }
}
