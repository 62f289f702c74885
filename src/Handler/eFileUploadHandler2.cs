/*
 * Serves two actions on the attachment field of an eFileUpload control. The request body is the
 * encrypted, serialized control, which supplies the connection, table, field and row condition.
 * _action then chooses between returning the stored file name and clearing the field. Every
 * outcome, errors included, goes back as plain text.
 */
using System;
using System.Linq;
using System.Text;

using System.Web;
using System.Web.SessionState;
using System.Data;
using System.IO;
using System.Xml;
using altaTec.Data;
using altaTec.Json;
using altaTec.Security;
namespace altaTec.Web.HtmlControls.Handler
{
    class eFileUploadHandler2 : System.Web.IHttpHandler, System.Web.SessionState.IRequiresSessionState, System.Web.SessionState.IReadOnlySessionState
    {

        public bool IsReusable
        {
            get { return false; }
        }

        public void ProcessRequest(System.Web.HttpContext context)
        {
            StringBuilder sb = new StringBuilder();
            try
            {
                //Request.InputStream为提交的数据流
                Stream stream = context.Request.InputStream;
                // Stream.Length sizes the read, so the whole body is taken in one call.
                BinaryReader br = new BinaryReader(stream, Encoding.UTF8);
                //二进制读入
                byte[] content = br.ReadBytes((int)stream.Length);
                //将二进制数据转换为字符串
                string _object = Encoding.UTF8.GetString(content);
                eDESCryptography ec = new eDESCryptography();
                _object = ec.Decrypt(_object);
                eFileUpload ef = (eFileUpload)Serialization.Deserialize(_object, typeof(eFileUpload));

                eDbManager dbm = new eDbManager(ef.DbConfigString);
                eDbOperator dbo = dbm.CreateDbOperator();
                

                

                // The body already carries the object, so _action comes from Request's combined
                // lookup over query string, form, cookies and server variables. An unknown or
                // missing action leaves the response empty.
                switch(context.Request["_action"])
                {
                    case "load":
                        #region ====Load附件XML====

                        DataTable dt = new DataTable();
                        object obj=dbo.ExecuteScalar(string.Format("select {0} from {1} where {2}", ef.FieldName, ef.TableName, ef.Where));
                        // An empty field answers with empty text, which is the result for a field
                        // never uploaded to or already cleared.
                        if (obj == null || Convert.IsDBNull(obj))
                        {
                            break;
                        }
                        else if (obj.GetType() == typeof(string))
                        {
                            // Text values are the XML written by eFileUploadHandler with its
                            // embedded schema. DTD processing is prohibited and no resolver is set
                            // before reading, and only the first row's file name is returned,
                            // HTML-encoded.
                            XmlReaderSettings settings = new XmlReaderSettings();
                            settings.DtdProcessing = DtdProcessing.Prohibit;
                            settings.XmlResolver = null;
                            dt.ReadXml(XmlReader.Create(new StringReader(Convert.ToString(obj)), settings));
                            sb.Append(HttpUtility.HtmlEncode(dt.Rows[0]["name"]));
                        }
                        else
                        {
                            // Binary columns keep no file name, so a generic attachment label with
                            // an image is returned instead.
                            sb.Append("附件<img src='-eImageHandler.ashx?name=fj'/>");
                        }
                        break;
                        #endregion
                    case "clear":
#region =====清空附件=====

                        // Setting the field to null is what makes the next load return empty text.
                        dbo.ExecuteNonQuery(string.Format("update {0} set {1}=null where {2}", ef.TableName, ef.FieldName, ef.Where));
                        sb = new StringBuilder("ok");
#endregion
                        break;
                }


                context.Response.ContentType = "text/plain";
                context.Response.Write(sb.ToString());
                



            }
            catch (Exception e)
            {
                context.Response.ContentType = "text/plain";
                context.Response.Write(e.Message);
            }
        }
    }
}
