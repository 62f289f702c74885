/*
 * Takes the multipart upload posted by the form that eFileUpload renders and writes each file into
 * a database field. It first decrypts and deserializes the hidden _object field, which supplies
 * the connection, table, field, row condition and size limit. A text column receives an XML
 * document holding the file name, bytes and MIME type, and any other column receives the raw
 * bytes. The reply is a script that runs in the hidden iframe the form targets: it alerts the
 * parent page and reloads its client object, or it alerts the error message.
 */
using System;
using System.Linq;
using System.Text;

using System.Web;
using System.Web.SessionState;
using System.Data;
using System.IO;
using altaTec.Data;
using altaTec.Json;
using altaTec.Security;

namespace altaTec.Web.HtmlControls.Handler
{
    /// <summary>
    /// The marker interfaces give the request read-only session access; ProcessRequest itself never
    /// reads the session.
    /// </summary>
    class eFileUploadHandler : System.Web.IHttpHandler, System.Web.SessionState.IReadOnlySessionState, System.Web.SessionState.IRequiresSessionState
    {

        public bool IsReusable
        {
            get { return false; }
        }
        public void ProcessRequest(System.Web.HttpContext context)
        {
            try
            {
                string _object=context.Request["_object"];
                eDESCryptography ec = new eDESCryptography();
                // The value is the encrypted serialization made in eFileUpload.Render, and any
                // exception from decrypting or deserializing it lands in the catch below and is
                // shown as an alert.
                _object = ec.Decrypt(_object);
                eFileUpload ef=(eFileUpload)Serialization.Deserialize(_object,typeof(eFileUpload));
                eDbManager dbm = new eDbManager(ef.DbConfigString);
                eDbOperator dbo = dbm.CreateDbOperator();
                
                if (context.Request.Files.Count == 0)
                {
                    throw new Exception("没有数据");
                }

                for (int i = 0; i < context.Request.Files.Count; i++)
                {
                    System.Web.HttpPostedFile file=context.Request.Files[i];

                    // MaxSize counts thousands of bytes, so the default 1000 allows up to
                    // 1,000,000 bytes per file. One oversized file stops the loop, after the files
                    // before it have already been written.
                    if (file.ContentLength > ef.MaxSize * 1000)
                    {
                        throw new Exception("上传文件大小超过限制");
                    }
                    else if (file.ContentLength > 0 || !string.IsNullOrEmpty(file.FileName))
                    {

                        // This query only checks that the Where condition matches at least one
                        // row; the selected values are not used.
                        DataTable dt = dbo.ExecuteTable(string.Format("select {0} from {1} where {2}", ef.FieldName, ef.TableName, ef.Where));

                        if (dt.Rows.Count == 0)
                        {
                            throw new Exception("没有找到保存附件的记录");
                        }

                        // The stored format follows the type of the first selected column, and
                        // eFileUploadHandler2 reads the field back by the same test.
                        if (dt.Columns[0].DataType == typeof(string))
                        {
                            #region ====file 存储为Xml====

                            //file grid 
                            DataTable fileGrid = new DataTable("table1");
                            fileGrid.Columns.Add("name", typeof(string));
                            fileGrid.Columns.Add("content", typeof(byte[]));
                            fileGrid.Columns.Add("type", typeof(string));
                            DataRow fileRow = fileGrid.NewRow();
                            fileRow["name"] = Path.GetFileName(file.FileName);
                            fileRow["type"] = file.ContentType;
                            byte[] content = new byte[file.ContentLength];
                            file.InputStream.Read(content, 0, file.ContentLength);
                            fileRow["content"] = content;
                            fileGrid.Rows.Add(fileRow);

                            //将名称数据、内容、MIME类型存储为XML
                            System.IO.StringWriter sw = new System.IO.StringWriter();
                            // WriteSchema embeds the table schema, so the reading side can rebuild
                            // the name, content and type columns from the text alone.
                            fileGrid.WriteXml(sw, XmlWriteMode.WriteSchema);

                            //执行SQL命令,将数据保存
                            string commandText = string.Format("update {0} set {1}=? where {2}", ef.TableName, ef.FieldName, ef.Where);
                            // Every posted file updates the same field in the rows matched by
                            // Where, so with several files the last one written is what remains.
                            dbo.ExecuteNonQuery(commandText, sw.ToString());
                            #endregion
                        }
                        else
                        {
                            byte[] content = new byte[file.ContentLength];
                            file.InputStream.Read(content, 0, file.ContentLength);
                            string commandText = string.Format("update {0} set {1}=? where {2}", ef.TableName, ef.FieldName, ef.Where);
                            dbo.ExecuteNonQuery(commandText, content);
                        }
                    }

                }

                context.Response.Write("<script type='text/javascript'>window.parent.alert('上传成功！');");
                // ID is the client variable that eFileUpload.Render declares, reached through
                // window.parent because this response loads inside the iframe.
                context.Response.Write("window.parent." + ef.ID + ".load();");
                context.Response.Write("</script>");
            }
            catch (Exception e)
            {
                context.Response.Write("<script type='text/javascript'>window.parent.alert('" + HttpUtility.JavaScriptStringEncode(e.Message) + "');</script>");
            }
        }

    }


}
