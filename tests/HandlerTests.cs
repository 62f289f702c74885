/*
 * Drives the other HTTP handlers through Host against a fresh SQLite database from
 * Host.NewDatabase. The tree test loads child nodes for a key, both from the tree's own node list
 * and from a table. The form tests post a serialized eFormStorer with form values and check rows
 * that were saved or refused. The upload tests build multipart bodies by hand and check the stored
 * bytes and the load and clear actions. The last test fetches the bundled scripts, styles and
 * images.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Web;
using altaTec.Data;
using Xunit;

namespace altaTec.Web.HtmlControls.Tests
{
    public class HandlerTests
    {
        [Fact]
        public void TreeLoadsChildrenFromNodeListAndDatabase()
        {
            eTreeView tree = new eTreeView("tree1");
            // Nodes added by hand are listed under "root" ahead of the database rows. The test
            // expects Fixed before B.
            tree.AddNode("root", "n1", "Fixed", 0);
            eTreeNode named = new eTreeNode("root", "n2", "R&D <West>");
            // The apostrophe in the string argument tests escaping inside the evt attribute.
            named.AddEventListener("openDept", "Tom's", 2);
            tree.AddNode(named);
            tree.DbConfigString = Host.NewDatabase();
            tree.DataSource.SelectCommandText = "select * from tree";
            tree.DataSource.IdField = "id";
            tree.DataSource.ParentIdField = "pid";
            tree.DataSource.TextField = "text";
            tree.DataSource.SortField = "sort";
            tree.DataSource.IsLeafField = "isleaf";

            string html = Host.Post("/-eTreeViewHandler.ashx", "cId=tree1&nodeKey=root", tree.ToString());
            // B (sort 1) comes before A (sort 2), which shows the database children are ordered by
            // the sort field.
            Assert.True(html.IndexOf(">Fixed<") < html.IndexOf(">B<") && html.IndexOf(">B<") < html.IndexOf(">A<"));
            // A has isleaf 0 and gets an image element. B has isleaf 1 and gets none.
            Assert.Contains("id='tree1_1_img_'", html);
            Assert.DoesNotContain("id='tree1_2_img_'", html);
            Assert.Contains(">R&amp;D &lt;West&gt;<", html);
            Assert.Contains("evt=\"" + HttpUtility.HtmlEncode("openDept('Tom\\u0027s',2)") + "\"", html);

            // Asking for node key 1 returns only the row whose pid is '1'.
            html = Host.Post("/-eTreeViewHandler.ashx", "cId=tree1&nodeKey=1", tree.ToString());
            Assert.Contains(">A1<", html);
            Assert.DoesNotContain(">A<", html);
        }

        /// <summary>
        /// Posts form-urlencoded, so the schema and the txt* controls arrive as form fields. Only
        /// the schema is URL-encoded; the other values are inserted into the body as given.
        /// </summary>
        private static string SaveForm(string cstr, string id, string name, string age, Type ageType = null)
        {
            eFormStorer storer = new eFormStorer("person", "id");
            storer.DbConfigString = cstr;
            storer.AddColumn("id", typeof(int), "txtId", "ID");
            // FormRejectsEmptyRequiredFieldAndBadNumber expects the empty-field error to name this
            // column.
            storer.AddColumn("name", typeof(string), "txtName", "Name", false);
            storer.AddColumn("age", ageType ?? typeof(int), "txtAge", "Age");
            string body = string.Format("{0}={1}&txtId={2}&txtName={3}&txtAge={4}", eFormStorer.c_schema_name, HttpUtility.UrlEncode(storer.ToString()), id, name, age);
            return Host.Post("/-eFormStorerHandler.ashx", "", body, "application/x-www-form-urlencoded");
        }

        [Fact]
        public void FormSavesNewAndExistingRows()
        {
            string cstr = Host.NewDatabase();
            eDbOperator db = new eDbManager(cstr).CreateDbOperator();
            // An empty id is expected to insert a new row. The test looks for it at key 8, one
            // past the seeded row 7.
            Assert.Contains("保存成功", SaveForm(cstr, "", "Ann", "40"));
            Assert.Equal("Ann", db.ExecuteScalar("select name from person where id = 8"));
            // Id 7 already exists, so this save updates that row. The row count stays at two.
            Assert.Contains("保存成功", SaveForm(cstr, "7", "Bob", "31"));
            Assert.Equal(31L, db.ExecuteScalar("select age from person where id = 7"));
            Assert.Equal(2L, db.ExecuteScalar("select count(*) from person"));
        }

        [Fact]
        public void FormRejectsEmptyRequiredFieldAndBadNumber()
        {
            string cstr = Host.NewDatabase();
            Assert.Contains("不允许为空：未填写完整，请检查：Name", SaveForm(cstr, "", "", "40"));
            // "forty" cannot become an int, so the error names the Age column.
            Assert.Contains("Age 数值类型错误！", SaveForm(cstr, "", "Ann", "forty"));
            // the conversion error echoes the value: its quote stays inside the script string
            Assert.Contains("40\\\"", SaveForm(cstr, "", "Ann", "40\"", typeof(long)));
            // Only the seeded row remains, so none of the three refused saves wrote anything.
            Assert.Equal(1L, new eDbManager(cstr).CreateDbOperator().ExecuteScalar("select count(*) from person"));
        }

        /// <summary>
        /// Builds a multipart body with two parts. The _object part carries the control encrypted
        /// the same way as ToString, and the myFile part carries the file.
        /// </summary>
        private static string Upload(eFileUpload upload, string fileName, string content)
        {
            string boundary = "----b0undary";
            StringBuilder body = new StringBuilder();
            body.AppendFormat("--{0}\r\nContent-Disposition: form-data; name=\"_object\"\r\n\r\n{1}\r\n", boundary, new altaTec.Security.eDESCryptography().Encrypt(altaTec.Json.Serialization.Serialize(upload)));
            body.AppendFormat("--{0}\r\nContent-Disposition: form-data; name=\"myFile\"; filename=\"{1}\"\r\nContent-Type: text/plain\r\n\r\n{2}\r\n--{0}--\r\n", boundary, fileName, content);
            // Host.Run gives raw bytes, which are read back as UTF-8 to find the script that makes
            // the parent page reload the control.
            return Encoding.UTF8.GetString(Host.Run("/-eFileUploadHandler.ashx", "", Encoding.UTF8.GetBytes(body.ToString()), "multipart/form-data; boundary=" + boundary));
        }

        [Fact]
        public void UploadsIntoTextAndBinaryColumns()
        {
            string cstr = Host.NewDatabase();
            eFileUpload text = new eFileUpload("up1");
            text.DbConfigString = cstr;
            // Targets doc.xml with the condition written as "where id = 1". The binary control
            // below uses "id = 1" instead, and both are expected to reach row 1.
            text.SaveTo("doc", "xml", "where id = 1");
            eFileUpload binary = new eFileUpload("up2");
            binary.DbConfigString = cstr;
            binary.SaveTo("doc", "data", "id = 1");

            Assert.Contains("window.parent.up1.load();", Upload(text, "R&D notes.txt", "hello"));
            Assert.Contains("window.parent.up2.load();", Upload(binary, "raw.bin", "bytes"));
            eDbOperator db = new eDbManager(cstr).CreateDbOperator();
            DataTable files = new DataTable();
            // The text column stores a DataTable as XML, with the file's name and its content as
            // bytes.
            files.ReadXml(new StringReader((string)db.ExecuteScalar("select xml from doc")));
            Assert.Equal("R&D notes.txt", files.Rows[0]["name"]);
            Assert.Equal("hello", Encoding.UTF8.GetString((byte[])files.Rows[0]["content"]));
            // The binary column stores the file's bytes as they are.
            Assert.Equal("bytes", Encoding.UTF8.GetString((byte[])db.ExecuteScalar("select data from doc")));

            string textObject = new altaTec.Security.eDESCryptography().Encrypt(altaTec.Json.Serialization.Serialize(text));
            // load returns the stored file name HTML-encoded, clear empties the column, and a
            // later load returns "".
            Assert.Equal("R&amp;D notes.txt", Host.Post("/-eFileUploadHandler2.ashx", "_action=load", textObject));
            Assert.Equal("ok", Host.Post("/-eFileUploadHandler2.ashx", "_action=clear", textObject));
            Assert.Equal("", Host.Post("/-eFileUploadHandler2.ashx", "_action=load", textObject));
            Assert.Equal(DBNull.Value, db.ExecuteScalar("select xml from doc"));

            // Row 2 does not exist, so the upload is expected to report that no record was found,
            // and load returns "".
            text.SaveTo("doc", "xml", "id = 2");
            Assert.Contains("没有找到保存附件的记录", Upload(text, "notes.txt", "hello"));
            Assert.Equal("", Host.Post("/-eFileUploadHandler2.ashx", "_action=load", new altaTec.Security.eDESCryptography().Encrypt(altaTec.Json.Serialization.Serialize(text))));
        }

        [Fact]
        public void UploadRefusesFileOverMaxSize()
        {
            eFileUpload upload = new eFileUpload("up1");
            upload.DbConfigString = Host.NewDatabase();
            upload.SaveTo("doc", "xml", "id = 1");
            upload.MaxSize = 1;
            // A body of 1001 characters is expected to exceed a MaxSize of 1.
            Assert.Contains("上传文件大小超过限制", Upload(upload, "big.txt", new string('x', 1001)));
        }

        [Fact]
        public void ServesScriptsStylesAndImages()
        {
            string js = Host.Post("/-eJs.ashx", "", "");
            Assert.Contains("function eGridView(", js);
            Assert.Contains("function eTreeView(", js);
            Assert.Contains("function showCal(", js);
            Assert.Contains(".grid_class0", Host.Post("/-eStyle.ashx", "", ""));
            byte[] png = Host.Run("/-eImageHandler.ashx", "name=folder", new byte[0], "text/plain");
            // Bytes 1 to 3 of every PNG signature spell "PNG".
            Assert.Equal("PNG", Encoding.ASCII.GetString(png, 1, 3));
            // An .ashx name the factory does not know is expected to answer with text containing
            // "error:".
            Assert.Contains("error:", Host.Post("/-eNothing.ashx", "", ""));
        }
    }
}
