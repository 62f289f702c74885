/*
 * Three handlers each take a control description that arrives encrypted, decrypt it with
 * eDESCryptography, and deserialize it into the control type that supplies table, key and
 * connection settings. eFormStorerHandler reads that token from a request field. It builds one row
 * from the posted control values, validates it, writes it through eDbOperator, and replies with a
 * script for the parent frame. eTreeViewHandler reads the token from the request body. It gathers
 * the child nodes of a key from the static node list and, when a data source is set, from a query,
 * then writes their HTML. eGridViewDeleteHandler deletes the rows whose keys come in the
 * comma-separated "sid" value. Most failures are written into the response as text instead of
 * ending the request with an error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.SessionState;
using System.IO;
using System.Data;
using System.Text.RegularExpressions;
using System.Drawing.Imaging;
using altaTec.Json;
using altaTec.Data;
using altaTec.Security;

namespace altaTec.Web.HtmlControls.Handler
{
    /// <summary>
    /// Saves one posted form as a new row, driven by the column schema carried inside the decrypted
    /// eFormStorer.
    /// </summary>
    class eFormStorerHandler:IHttpHandler
    {
        #region IHttpHandler 成员
        /// <summary>
        /// False makes ASP.NET create a fresh instance for each request instead of pooling this
        /// one.
        /// </summary>
        public bool IsReusable
        {
            get { return false; }
        }

        public void ProcessRequest(HttpContext context)
        {
            try
            {
                // The token is read from the request under c_schema_name, not from the body. It
                // decrypts to the serialized eFormStorer that holds the table schema, key name,
                // table name and completion callback.
                String tokenData = context.Request[eFormStorer.c_schema_name];
                eDESCryptography crypto = new eDESCryptography();
                string result = crypto.Decrypt(tokenData);
                eFormStorer formReceiver = (eFormStorer)Serialization.Deserialize(result, typeof(eFormStorer));
                string cstr = "";
                if (string.IsNullOrEmpty(formReceiver.DbConfigString))
                {
                    cstr = WebConfigManager.GetDefaultConfigString();
                }
                else
                {
                    cstr = formReceiver.DbConfigString;
                }
                eDbManager dbManager = new eDbManager(cstr);
                eDbOperator dbOperator = dbManager.CreateDbOperator();
                // Clone gives an empty table with the same columns. The loop below reads each
                // column's control name from this clone, and the single new row is the only row
                // sent to Write.
                DataTable table = formReceiver.Table.Clone();
                DataRow dr = table.NewRow();
                foreach (DataColumn column in table.Columns)
                {
                    // Every column must map to a form control. One unmapped column aborts the
                    // whole save with an alert that names it.
                    if (column.ExtendedProperties[eFormStorer.c_control_name] == null)
                    {
                        throw new Exception(string.Format("列[{0}]对应控件名称未取得", column.ColumnName));
                    }
                    // Request[] looks the control name up across query string, form, cookies and
                    // server variables. Trimming turns whitespace-only input such as "   " into
                    // "", so it is treated as empty below.
                    string value = context.Request[column.ExtendedProperties[eFormStorer.c_control_name].ToString()];
                    if (!string.IsNullOrEmpty(value))
                    { value = value.Trim(); }

                    #region 校验
                    // Only the primary key column gets a generated value when it is empty. An
                    // Int32 key takes the value from GetMaxID for the table and key. A String key
                    // takes a 32-hex-digit Guid without hyphens. A key of any other type stays
                    // empty.
                    if (string.IsNullOrEmpty(value))
                    {
                        //主键处理，自增列
                        if (column.ColumnName.Equals(formReceiver.PrimaryKeyName, StringComparison.CurrentCultureIgnoreCase))
                        {

                            if (column.DataType == typeof(System.Int32))
                            {
                                value = Convert.ToString(dbOperator.GetMaxID(formReceiver.TableName, formReceiver.PrimaryKeyName));
                            }
                            else if (column.DataType == typeof(System.String))
                            {
                                value = Guid.NewGuid().ToString("N");
                            }
                        }
                        // This runs before the AutoIncrement skip, so an empty column that
                        // disallows null is rejected here even if it auto-increments, unless a key
                        // value was generated above.
                        if ((string.IsNullOrEmpty(value)) && column.AllowDBNull == false)
                        {
                            throw new Exception("不允许为空：未填写完整，请检查：" + column.Caption);
                        }
                    }
                    else
                    {
                        // Only the format is checked. Int32 accepts an optional minus and then
                        // digits, for example "-12". Decimal and Double also allow one dot
                        // followed by optional digits, so "12.5" and "12." pass but ".5" fails.
                        // The pattern has no length bound, so an Int32 value of "99999999999"
                        // passes.
                        if (column.DataType == typeof(System.Int32) ||
                            column.DataType == typeof(System.Decimal) ||
                            column.DataType == typeof(System.Double))
                        {
                            Regex regex = new Regex(column.DataType == typeof(System.Int32) ? @"^[-]?\d+$" : @"^[-]?\d+[.]?\d*$");
                            if (!regex.IsMatch(value))
                            {
                                throw new Exception(column.Caption + " 数值类型错误！");
                            }
                        }
                        else if (column.DataType == typeof(DateTime))
                        {
                            // The parsed date is only a check, because the trimmed string itself
                            // is what gets stored.
                            DateTime dt;
                            if (!DateTime.TryParse(value, out dt))
                            {
                                throw new Exception("时间格式错误！" + column.Caption);
                            }
                        }
                    }
                    #endregion

                    //自增列，无需赋值
                    if (column.AutoIncrement)
                    {
                        continue;
                    }

                    // Empty input is stored as DBNull. Other input is assigned as a string, and
                    // the DataRow converts it to the column's type on assignment.
                    if (string.IsNullOrEmpty(value))
                    {
                        dr[column.ColumnName] = DBNull.Value;
                    }
                    else
                    {
                        dr[column.ColumnName] = value;
                    }
                }
                // AcceptChanges moves the new row from Added to Unchanged before the table is
                // handed to Write.
                table.Rows.Add(dr);
                table.AcceptChanges();
                dbOperator.Write(table);
                // The reply is a script that runs in the parent frame. Without a callback it shows
                // a success alert. With SaveCompletedEventHandler "onSaved()" it emits
                // eval(parent.onSaved());.
                StringBuilder script = new StringBuilder();
                script.AppendLine("<script type='text/javascript'>");
                if (string.IsNullOrEmpty(formReceiver.SaveCompletedEventHandler))
                {
                    script.AppendLine("parent.alert('保存成功！');");
                }
                else
                {
                    script.AppendFormat("eval(parent.{0});", formReceiver.SaveCompletedEventHandler).AppendLine();
                }
                script.AppendLine("</script>");
                context.Response.ContentType = "text/html";
                context.Response.Write(script.ToString());
            }
            catch (Exception e)
            {
                // Any exception, including the validation messages above, becomes an alert.
                // JavaScriptStringEncode escapes quotes and line breaks so the message stays
                // inside the string literal.
                context.Response.ContentType = "text/html";
                context.Response.Write("<script type='text/javascript'>");
                context.Response.Write("alert(\"" + HttpUtility.JavaScriptStringEncode(e.Message) + "\")");
                context.Response.Write("</script>");
            }
        }

        #endregion
    }

    /// <summary>
    /// Returns the HTML for the children of one tree node, combining configured static nodes with
    /// rows from an optional query.
    /// </summary>
    class eTreeViewHandler : IHttpHandler
    {
        #region IHttpHandler 成员
        public bool IsReusable
        {
            get { return false; }
        }

        public void ProcessRequest(HttpContext context)
        {
            // "db" is an optional appSettings index. Every node built from the query carries this
            // value as its ParentDbIndex.
            string nodeKey = context.Request["nodeKey"];
            string dbIndex = context.Request["db"];

            System.IO.Stream requestStream = context.Request.InputStream;
            System.IO.BinaryReader requestReader = new System.IO.BinaryReader(requestStream, System.Text.Encoding.UTF8);
            // The whole body is read as UTF-8 encrypted text, and the stream length is cast to
            // int.
            byte[] bytes = requestReader.ReadBytes((int)requestStream.Length);
            string json = System.Text.Encoding.UTF8.GetString(bytes);

            // Decryption and deserialization run before the try, so an exception here is not
            // written back as text.
            eDESCryptography crypto = new eDESCryptography();
            string result = crypto.Decrypt(json);
            eTreeView treeView = (eTreeView)Serialization.Deserialize(result, typeof(eTreeView));

            try
            {
                StringBuilder innerHtml = new StringBuilder();
                // With no key given, the root key is used, so the first request loads the top
                // level.
                if (string.IsNullOrEmpty(nodeKey))
                {
                    nodeKey = treeView.RootNodeKey;
                }

                //从节点列表中获得下级节点
                IList<eTreeNode> treeNodes = new List<eTreeNode>();
                // Static children come first in the output. They match on an exact, case-sensitive
                // comparison of ParentId with the key.
                foreach (eTreeNode node in treeView.DefaultNodeList)
                {
                    //返回该节点的所有下级节点
                    if (node.ParentId == nodeKey)
                    {
                        treeNodes.Add(node);
                    }
                }

                //如果定义了数据源，那么构造节点列表
                DataRow[] rows = new DataRow[0];
                // The test reads DataSource.SelectCommandText, while the command actually run is
                // DataSourceSql with the escaped key placed at {0}.
                if (!string.IsNullOrEmpty(treeView.DataSource.SelectCommandText))
                {
                    DataTable table = new DataTable();
                    string cstr = string.Empty;
                    int index = 0;
                    // The connection is chosen in order. A numeric "db" value selects appSettings
                    // "emisdb{n}", so db=2 reads emisdb2. Otherwise a non-negative DbConfigIndex
                    // selects its own emisdb entry. Otherwise DbConfigString is used.
                    if (int.TryParse(dbIndex, out index))
                    {
                        cstr = System.Web.Configuration.WebConfigurationManager.AppSettings[string.Format("emisdb{0}", index)];
                    }
                    else if (treeView.DbConfigIndex >= 0)
                    {
                        cstr = System.Web.Configuration.WebConfigurationManager.AppSettings[string.Format("emisdb{0}", treeView.DbConfigIndex)];
                    }
                    else
                    {
                        cstr = treeView.DbConfigString;
                    }

                    eDbManager manager = new eDbManager(cstr);
                    eDataAdapter adapter = manager.CreateDataAdapter();
                    // Quotes are doubled so the key fits inside a quoted literal in the SQL
                    // template, for example O'Brien becomes O''Brien.
                    string safeNodeKey = nodeKey == null ? null : nodeKey.Replace("'", "''");
                    adapter.SelectCommandText = string.Format(treeView.DataSourceSql, safeNodeKey);

                    adapter.Fill(table);
                    rows = table.Select();
                }

                // The ID, Text and ParentId columns are read unconditionally, so each one must
                // exist in the query result.
                foreach (DataRow row in rows)
                {
                    eTreeNode treeNode = new eTreeNode();
                    treeNode.ID = row[treeView.DataSource.IdField].ToString();
                    treeNode.Text = row[treeView.DataSource.TextField].ToString();
                    treeNode.ParentId = row[treeView.DataSource.ParentIdField].ToString();
                    treeNode.ParentDbIndex = dbIndex;//传递下级节点的数据源

                    //下层节点数据源时图标
                    if (treeView.DataSource.DefinedImage && !Convert.IsDBNull(row[treeView.DataSource.ImageKeyField]))
                    {
                        treeNode.ImageKey = row[treeView.DataSource.ImageKeyField].ToString();
                    }
                    //下层节点数据源时事件定义
                    if (treeView.DataSource.DefinedEvent && !Convert.IsDBNull(row[treeView.DataSource.EventField]))
                    {
                        treeNode.ClientEventHandler = row[treeView.DataSource.EventField].ToString();
                    }
                    if (treeView.DataSource.DefinedIsLeaf && !Convert.IsDBNull(row[treeView.DataSource.IsLeafField]))
                    {
                        // Any non-zero number marks a leaf. A value that is not numeric throws,
                        // and the catch reports it.
                        treeNode.IsLeaf = Convert.ToInt16(row[treeView.DataSource.IsLeafField]) != 0;
                    }
                    // Tag and DbIndex are optional. When one is configured but its column is
                    // missing, the error names that column.
                    if (!string.IsNullOrEmpty(treeView.DataSource.TagField))
                    {
                        if (row.Table.Columns.Contains(treeView.DataSource.TagField))
                        {
                            treeNode.Tag = Convert.ToString(row[treeView.DataSource.TagField]);
                        }
                        else
                        {
                            throw new Exception("查询结果不包含列：" + treeView.DataSource.TagField);
                        }
                    }

                    if (!string.IsNullOrEmpty(treeView.DataSource.DbIndexField))
                    {
                        if (row.Table.Columns.Contains(treeView.DataSource.DbIndexField))
                        {
                            treeNode.DbIndex = Convert.ToString(row[treeView.DataSource.DbIndexField]);
                        }
                        else
                        {
                            throw new Exception("查询结果不包含列：" + treeView.DataSource.DbIndexField);
                        }
                    }

                    treeNodes.Add(treeNode);
                }
                // The static nodes and the query nodes are rendered together. No content type is
                // set on success.
                innerHtml.Append(treeView.GetTreeNodeHTML(treeNodes));
                context.Response.Write(innerHtml.ToString());
            }
            catch (Exception e)
            {
                // Only errors raised after decryption reach this point, and they are sent back as
                // plain message text.
                context.Response.ContentType = "text/plain";
                context.Response.Write(e.Message);
            }
        }
        #endregion
    }

    /// <summary>
    /// Deletes the selected grid rows whose keys arrive in "sid". It answers "ok" on success and
    /// the error message otherwise.
    /// </summary>
    class eGridViewDeleteHandler : IHttpHandler
    {
        #region IHttpHandler 成员
        public bool IsReusable
        {
            get { return false; }
        }

        public void ProcessRequest(HttpContext context)
        {
            // The content type is set before the try, so both "ok" and error text go out as plain
            // text.
            context.Response.ContentType = "text/plain";
            try
            {
                string pvals = context.Request["sid"];
                if (string.IsNullOrEmpty(pvals))
                {
                    throw new Exception("请选择记录！");
                }

                System.IO.Stream requestStream = context.Request.InputStream;
                System.IO.BinaryReader requestReader = new System.IO.BinaryReader(requestStream, System.Text.Encoding.UTF8);
                byte[] bytes = requestReader.ReadBytes((int)requestStream.Length);
                string json = System.Text.Encoding.UTF8.GetString(bytes);

                eDESCryptography crypto = new eDESCryptography();
                string result = crypto.Decrypt(json);
                eGridView gridView = (eGridView)Serialization.Deserialize(result, typeof(eGridView));

                // All three settings are required. Unlike the form storer, this handler has no
                // default connection fallback.
                if (string.IsNullOrEmpty(gridView.TableName))
                {
                    throw new Exception("数据表未定义！");
                }
                if (string.IsNullOrEmpty(gridView.PrimaryKey))
                {
                    throw new Exception("关键字段未定义！");
                }
                if (string.IsNullOrEmpty(gridView.DbConfigString))
                {
                    throw new Exception("连库字符串未赋值！");
                }
                eDbManager manager = new eDbManager(gridView.DbConfigString);
                eDbOperator dbOperator = manager.CreateDbOperator();

                // Every key is quoted: quotes are doubled and commas become "','". For example,
                // sid "a,b" gives delete from T where K in ('a','b'). The keys are therefore
                // always compared as string literals.
                string deleteSql = "delete from {0} where {1} in ('{2}')";
                deleteSql = string.Format(deleteSql, gridView.TableName, gridView.PrimaryKey, pvals.Replace("'", "''").Replace(",", "','"));
                dbOperator.ExecuteNonQuery(deleteSql);
                // Callers tell success apart from failure by this exact text.
                context.Response.Write("ok");
            }
            catch (Exception e)
            {
                context.Response.Write(e.Message);
            }
        }
        #endregion
    }
}
