/*
 * Produces one rendered page of grid data from a decrypted eGridView description. It applies the
 * page index, the filter "f" and the sort "s" taken from the request. Rows come either from the
 * configured query or from a DataTable stored in session under DataSourceId. A filter or sort is
 * always applied in memory through DataTable.Select, followed by slicing from StartIndex for
 * PageSize rows. RecordCount and DataSource are set before Render, and errors are written back as
 * plain text.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.SessionState;
using System.IO;
using System.Data;
using altaTec.Json;
using altaTec.Data;
using altaTec.Security;

namespace altaTec.Web.HtmlControls.Handler
{
    /// <summary>
    /// IReadOnlySessionState gives the handler read-only access to Session, which holds the session
    /// data sources.
    /// </summary>
    public class eGridViewHandler : IHttpHandler, IReadOnlySessionState,IRequiresSessionState
    {
        #region IHttpHandler 成员
        public bool IsReusable
        {
            get { return false; }
        }

        public void ProcessRequest(HttpContext context)
        {
            try
            {
                System.IO.Stream requestStream = context.Request.InputStream;
                System.IO.BinaryReader requestReader = new System.IO.BinaryReader(requestStream, System.Text.Encoding.UTF8);
                byte[] bytes = requestReader.ReadBytes((int)requestStream.Length);
                string json = System.Text.Encoding.UTF8.GetString(bytes);

                eDESCryptography crypto = new eDESCryptography();
                string result = crypto.Decrypt(json);
                eGridView gridView = (eGridView)Serialization.Deserialize(result, typeof(eGridView));
                if (!string.IsNullOrEmpty(context.Request["pageindex"]))
                {
                    // Convert.ToInt16 throws on non-numeric or out-of-range values such as
                    // "40000", and the catch reports the message.
                    gridView.PageIndex = Convert.ToInt16(context.Request["pageindex"]);
                }
                string filter = context.Request["f"];//过滤
                string sort = context.Request["s"];//排序
                // Null values become empty strings so the Length checks that follow cannot fail.
                if (string.IsNullOrEmpty(filter))
                {
                    filter = string.Empty;
                }
                if (string.IsNullOrEmpty(sort))
                {
                    sort = string.Empty;
                }

                DataTable dt;
                if (string.IsNullOrEmpty(gridView.DataSourceId))
                {
                    if (string.IsNullOrEmpty(gridView.DbConfigString))
                    {
                        throw new Exception("连库字符串未赋值！");
                    }

                    eDbManager manager = new eDbManager(gridView.DbConfigString);
                    eDbOperator dbOperator = manager.CreateDbOperator();
                    eDataAdapter adapter = manager.CreateDataAdapter();
                    DataTable returnTable = new DataTable();

                    //过滤、排序不拼入sql：取出数据后按DataTable表达式进行，同session数据源
                    bool filterInMemory = !(filter.Length <= 0 && sort.Length <= 0);

                    adapter.SelectCommandText = gridView.SelectCommandText;

                    // Database paging is used only when nothing has to be filtered or sorted, and
                    // then the adapter supplies the total count.
                    if (gridView.AllowPaging && !filterInMemory)
                    {
                        adapter.Fill(returnTable, gridView.PageIndex, gridView.PageSize);//dt检索中分页
                        gridView.RecordCount = adapter.GetRecordCount();
                    }
                    else
                    {
                        adapter.Fill(returnTable);
                        returnTable = Select(returnTable, filter, sort);
                        if (gridView.AllowPaging)
                        {
                            // The count is taken after filtering and before slicing, so it is the
                            // number of matching rows. For example, 25 matches with StartIndex 20
                            // and PageSize 10 keep rows 20 to 24.
                            gridView.RecordCount = returnTable.Rows.Count;
                            DataTable page = returnTable.Clone();
                            for (int j = gridView.StartIndex; j < returnTable.Rows.Count && j < gridView.StartIndex + gridView.PageSize; j++)
                            {
                                page.ImportRow(returnTable.Rows[j]);
                            }
                            returnTable = page;
                        }
                    }

                    dt = returnTable;
                }
                else
                {
                    if (context.Session[gridView.DataSourceId] == null)
                    {
                        // The message starts with "err:" when the session entry is missing, either
                        // because it expired or because the ID is wrong.
                        throw new Exception("err:session丢失，或数据源ID设置错误！");
                    }

                    if (gridView.AllowPaging)
                    {
                        DataTable sessionTable = (DataTable)context.Session[gridView.DataSourceId];
                        sessionTable = Select(sessionTable, filter, sort);
                        dt = sessionTable.Clone();
                        int i = 0;
                        // The loop stops after PageSize rows or at the end of the table, whichever
                        // comes first.
                        for (int j = gridView.StartIndex; j < sessionTable.Rows.Count; j++)
                        {
                            if (i >= gridView.PageSize)
                            {
                                break;
                            }
                            dt.ImportRow(sessionTable.Rows[j]);
                            i++;
                        }
                        gridView.RecordCount = sessionTable.Rows.Count;
                    }
                    else
                    {
                        // Without a filter or sort, Select returns this same session table
                        // instance unchanged.
                        dt = (DataTable)context.Session[gridView.DataSourceId];
                        dt = Select(dt, filter, sort);
                    }
                }
                gridView.DataSource = dt;
                context.Response.ContentType = "text/plain";
                context.Response.Write(gridView.Render());
            }
            catch (Exception e)
            {
                context.Response.ContentType = "text/plain";
                context.Response.Write(e.Message);
            }
        }
        #endregion
        #region 私有方法
        /// <summary>
        /// Applies a DataTable filter expression and sort string, for example "Age &gt; 30" and
        /// "Name DESC". It returns a new table of the matching rows in sorted order. When both
        /// arguments are empty, the input table itself is returned. An invalid expression throws.
        /// </summary>
        private DataTable Select(DataTable table, string filter, string sort)
        {
            if (!(filter.Length <= 0 && sort.Length <= 0))
            {
                DataTable result = table.Clone();
                DataRow[] rows = table.Select(filter, sort);
                foreach (DataRow row in rows)
                {
                    result.ImportRow(row);
                }
                // Imported rows keep their RowState, and this marks them all Unchanged.
                result.AcceptChanges();
                return result;
            }
            else
            {
                return table;
            }
        }
        #endregion
    }

}
