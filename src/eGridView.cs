/*
 * Builds an HTML data grid and the client script that drives it. The parameterless Render turns
 * DataSource rows into a table with selection checkboxes, formatted cells, link and attachment
 * cells, and a page bar. Render(div, autoLoad) instead writes a script that creates a client
 * eGridView object holding this grid's configuration as an encrypted serialized string, and
 * optionally calls its load(). Only DataMember members go into that string, so the data table,
 * record count, page index and delete command stay on the server. Columns are added through the
 * AddColumn family, and DataSource and PrimaryKey must be set before the table is rendered.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.Serialization;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using altaTec.Json;
using altaTec.Security;

namespace altaTec.Web.HtmlControls
{
    /// <summary>
    /// KnownType lets link columns held in the eGridViewField list be serialized as their own type.
    /// </summary>
    [KnownType(typeof(eGridViewLinkField))]
    [DataContract]
    public class eGridView : eHtmlControl
    {

        [DataMember(Order = 1)]
        private IList<eGridViewField> _columns = new List<eGridViewField>();
        [DataMember(Order = 2)]
        private string _selectCommandText = string.Empty;
        [DataMember(Order = 3)]
        private string _tableName = string.Empty;
        /// <summary>
        /// Not a data member, so it is left out of the encrypted configuration that ToString
        /// produces.
        /// </summary>
        private string _deleteCommandText = string.Empty;
        private DataTable _dataTable = null;
        /// <summary>
        /// -1 means the total is unknown; PageCount stays 0 until RecordCount is assigned.
        /// </summary>
        private int _recordCount = -1;
        [DataMember(Order = 4)]
        private int _pageSize = 10;

        [DataMember(Order = 6)]
        public int BorderWidth { get; set; }
        [DataMember(Order = 7)]
        public string BorderColor { get; set; }

        [DataMember(Order = 5)]
        public string DbConfigString { get; set; }
        /// <summary>
        /// 每页显示的数据行数
        /// </summary>
        public int PageSize
        {
            get { return _pageSize; }
            // Setting a page size also turns paging on. Setting AllowPaging to false afterwards
            // still turns it off, so order matters.
            set
            {
                this._pageSize = value;
                this.AllowPaging = true;
            }
        }
        /// <summary>
        /// 当前页索引
        /// </summary>
        public int PageIndex { get; set; }
        public int PageCount
        {
            get
            {
                // Rounds up: 25 records at 10 per page gives 2.5, so 3 pages; 20 records gives
                // exactly 2; a negative count gives 0.
                return _recordCount < 0 ? 0 : (int)Math.Ceiling(Convert.ToDouble(_recordCount) / Convert.ToDouble(_pageSize));
            }
        }
        /// <summary>
        /// 每页开始索引
        /// </summary>
        public int StartIndex
        {
            // Zero-based offset of the first row on the current page, e.g. PageIndex 3 with
            // PageSize 10 gives 20. This assumes page numbers start at 1.
            get { return (PageIndex - 1) * PageSize; }
        }

        /// <summary>
        /// 分页时，服务器端返回的总记录数量
        /// </summary>
        public int RecordCount
        {
            get { return _recordCount; }
            set { _recordCount = value; }
        }
        /// <summary>
        /// 行高
        /// </summary>
        [DataMember(Order = 8)]
        public int RowHeight { get; set; }
        /// <summary>
        /// 启用分页
        /// </summary>
        [DataMember(Order = 20)]
        public bool AllowPaging { get; set; }
        /// <summary>
        /// css名称
        /// </summary>
        [DataMember(Order = 9)]
        public string CssClass { get; set; }
        /// <summary>
        /// select语句text(如果启用了分页可以只传字段名)或表名
        /// </summary>
        public string SelectCommandText
        {
            get { return _selectCommandText; }
            set { _selectCommandText = value; }
        }
        /// <summary>
        /// 删除sql语句
        /// </summary>
        public string DeleteCommandText
        {
            get { return _deleteCommandText; }
            set { _deleteCommandText = value; }
        }
        /// <summary>
        /// table名
        /// </summary>
        public string TableName
        {
            get { return _tableName; }
            set { _tableName = value; }
        }
        /// <summary>
        /// 数据源
        /// </summary>
        public DataTable DataSource
        {
            get { return _dataTable; }
            set { _dataTable = value; }
        }
        /// <summary>
        /// 列集合
        /// </summary>
        public IList<eGridViewField> Columns
        {
            get { return _columns; }
        }
        /// <summary>
        /// 主键
        /// </summary>
        [DataMember(Order = 10)]
        public string PrimaryKey { get; set; }
        /// <summary>
        /// 数据集id，关联用
        /// </summary>
        [DataMember(Order = 11)]
        public string DataSourceId { get; set; }
        /// <summary>
        /// 行双击处理程序
        /// </summary>
        [DataMember(Order = 12)]
        public string RowDoubleClickHandler { get; set; }

        /// <summary>
        /// Paging starts off and PageIndex at 1. _id receives the grid id, which names every
        /// generated element and the client variable.
        /// </summary>
        public eGridView(string id)
        {
            this.BorderWidth = 1;
            this.BorderColor = "#000000";
            this.PageIndex = 1;
            this.RowHeight = 20;
            this.AllowPaging = false;
            this.CssClass = "grid_class0";
            this._id = id;
            this.RowDoubleClickHandler = string.Empty;
        }

        public eGridViewField AddColumn(string headerText, string dataField)
        {
            // A width of -1 means no width style is written for the header cell, since Render only
            // styles widths above zero.
            return this.AddColumn(headerText, dataField, -1);
        }

        public eGridViewField AddColumn(string headerText, string dataField, int width)
        {
            eGridViewField field = new eGridViewField(headerText, dataField);
            field.Width = width;
            _columns.Add(field);
            return field;
        }

        /// <summary>
        /// DataType and DataFormat together drive cell formatting in Render. The format is ignored
        /// for types other than the date, time, double, VarNumeric and decimal ones.
        /// </summary>
        public eGridViewField AddColumn(string headerText, string dataField, int width, DbType dbType, string format)
        {
            eGridViewField field = new eGridViewField(headerText, dataField);
            field.Width = width;
            field.DataType = dbType;
            field.DataFormat = format;
            _columns.Add(field);
            return field;
        }
        #region 
        /// <summary>
        /// A link column shows the DisplayField value but passes the DataField value to the click
        /// handler, and shows NullOrEmptyText when the displayed value is empty.
        /// </summary>
        public eGridViewField AddLinkColumn(string headerText, string dataField, string displayField, string clickHandler, string nullOrEmptyText, int width)
        {
            eGridViewLinkField field = new eGridViewLinkField(headerText, dataField);
            field.Width = width;
            field.ClickHandler = clickHandler;
            field.DisplayField = displayField;
            field.NullOrEmptyText = nullOrEmptyText;
            _columns.Add(field);
            return field;
        }
        /// <summary>
        /// In Render, a non-empty fixed text replaces the cell value as the link label on every
        /// row.
        /// </summary>
        public eGridViewField AddLinkColumn(string headerText, string dataField, string clickHandler, string text, int width)
        {
            eGridViewLinkField field = new eGridViewLinkField(headerText, dataField, text);
            field.Width = width;
            field.ClickHandler = clickHandler;
            _columns.Add(field);
            return field;
        }
        public eGridViewField AddLinkColumn(string headerText, string dataField, string clickHandler, int width)
        {
            eGridViewLinkField field = new eGridViewLinkField(headerText, dataField);
            field.Width = width;
            field.ClickHandler = clickHandler;
            _columns.Add(field);
            return field;
        }

        public eGridViewField AddLinkColumn(string headerText, string dataField, string clickHandler)
        {
            return this.AddLinkColumn(headerText, dataField, clickHandler, -1);
        }

        /// <summary>
        /// Width arrives as a double and is truncated to an int, e.g. 80.9 becomes 80.
        /// </summary>
        public eGridViewFileUpload2Field AddFileUpload2Column(string headerText, string dataField, string uploadPath, double width)
        {
            eGridViewFileUpload2Field field = new eGridViewFileUpload2Field(headerText, dataField);
            field.UploadPath = uploadPath;
            field.Width = (int)width;
            _columns.Add(field);
            return field;
        }

        #endregion
        /// <summary>
        /// 获取组件HTML
        /// </summary>
        /// <returns></returns>
        public string GetHTML()
        {
            // Declares a client object named after the grid id that renders into an element with
            // that same id, then appends the server-rendered table. DataSource must therefore
            // already be set.
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("<script type=\"text/javascript\">");
            builder.AppendLine("//<![CDATA[");
            builder.AppendFormat("var {0} = new eGridView('{0}');", this._id).AppendLine();
            builder.AppendFormat("{0}.renderTo='{1}';", this._id, this._id).AppendLine();
            builder.AppendLine("//]]>");
            builder.AppendLine("</script>");
            builder.Append(Render());
            return builder.ToString();
        }
        /// <summary>
        /// 渲染到div1
        /// </summary>
        /// <param name="div1"></param>
        /// <b>示例A:</b>
        /// <code>
        /// div1.ID = "div2";
        /// altaTec.Web.HtmlControls.eGridView gd = new altaTec.Web.HtmlControls.eGridView("grid1");//表名
        /// gd.CssClass = "grid_class3";
        /// gd.AddColumn("编码", "cOrgCode", 50);
        /// gd.AddColumn("名称", "cOrgName", 50);
        /// gd.AddColumn("数量", "nQuantity", 50,DbType.Decimal,"#,##0.00");
        /// gd.DeleteCommandText = "update eg_initial set dDeleteTime=getdate() where cId= {0}";
        /// gd.PrimaryKey = "cId";
        /// //分页
        /// gd.AllowPaging = true;
        /// gd.RowHeight = 24;
        /// gd.PageSize = 2;
        /// gd.SelectCommandText = "eg_journal";//启用分页只会当表名存在时从表中查询，否则会当成SQL查询
        /// gd.Render(div1);
        /// </code>
        /// <b>示例B:</b>
        /// <code>
        /// HtmlGenericControl div1 = new HtmlGenericControl();
        /// div1.ID = "div2";
        /// altaTec.Web.HtmlControls.eGridView gd = new altaTec.Web.HtmlControls.eGridView("grid1");//表名
        /// gd.CssClass = "grid_class3";
        /// gd.AddColumn("编码", "cOrgCode", 50);
        /// gd.AddColumn("名称", "cOrgName", 50);
        /// gd.AddColumn("数量", "nQuantity",50,DbType.Decimal,"#,##0.00");
        /// gd.DeleteCommandText = "update eg_initial set dDeleteTime=getdate() where cId= {0}";
        /// gd.PrimaryKey = "cOrgCode";
        /// //分页；
        /// gd.AllowPaging = true;
        /// gd.RowHeight = 24;
        /// gd.PageSize = 2;
        /// //启用分页只会当表名存在时从表中查询，否则会当成SQL查询
        /// gd.SelectCommandText = @"eg_journal";
        /// gd.Render(div1);
        /// </code>
        public void Render(HtmlGenericControl div1, bool autoLoad)
        {
            // Writes script only, no table. It creates the client object, hands it the encrypted
            // configuration from ToString and the target div id, and with autoLoad calls load() at
            // once so the client can request the data itself.
            StringBuilder script = new StringBuilder();
            script.AppendLine("<script type='text/javascript'>");
            script.AppendLine("//<![CDATA[");
            script.AppendFormat("var {0} = new eGridView('{0}');", this.ID).AppendLine();
            script.AppendFormat("{0}.object = \"{1}\";", this._id, this.ToString()).AppendLine();
            script.AppendFormat("{0}.renderTo='{1}';", this.ID, div1.ID).AppendLine();
            if (autoLoad)
            {
                script.AppendFormat("{0}.load();", this.ID).AppendLine();
            }
            script.AppendLine("//]]>");
            script.AppendLine("</script>");
            // Assigning InnerHtml replaces whatever the div held before.
            div1.InnerHtml = script.ToString();
        }

        /// <summary>
        /// Json
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Serializes the data-member fields and properties, then encrypts the result.
            // PageIndex, RecordCount, DataSource and DeleteCommandText are not part of it.
            eDESCryptography des = new eDESCryptography();
            return  des.Encrypt(altaTec.Json.Serialization.Serialize<eGridView>(this));
        }

        public override string Render()
        {
            // Page numbers are one-based; 0 or a negative value is raised to 1 before the table
            // and page bar are drawn.
            if (PageIndex < 1)
            {
                PageIndex = 1;
            }
            StringBuilder grid = new StringBuilder();
            //渲染表头
            grid.AppendFormat("<table id=\"table_{1}\" border='1' cellspacing='0' cellpadding='4' class='{0}'>", this.CssClass, this._id);
            grid.Append("<tr style='background-color:#eeeeee;font-weight:bold;'>");
            //加入一个选择的checkbox
            grid.AppendFormat("<td style='width:15px;'><input type='checkbox' id='{0}_ckbSelectAll' onclick='_selectAll({0},this)'></td>", this._id);
            foreach (eGridViewField field in this.Columns)
            {
                grid.AppendFormat("<td{0}>{1}</td>", (field.Width > 0 ? string.Format(" style=\"width:{0}px;\"", field.Width) : string.Empty), field.HeaderText);
            }
            grid.Append("</tr>");
            //渲染表内容
            string cellText = "", cellValue = "";
            int rowCnt = 0;
            // DataSource must be set, and PrimaryKey must name one of its columns. Each row's key
            // value becomes both the checkbox value and the double-click argument.
            foreach (DataRow row in this._dataTable.Rows)
            {
                cellValue = Convert.ToString(row[PrimaryKey]);
                grid.Append("<tr onmouseover=\"this.className='gridhover'\" onmouseout=\"this.className='gridout'\"");
                if (!string.IsNullOrEmpty(RowDoubleClickHandler))
                {
                    // JsArgument escapes the key first for the quoted JavaScript string, then for
                    // the HTML attribute that contains it.
                    grid.AppendFormat(" ondblclick=\"{0}('{1}')\"", RowDoubleClickHandler, JsArgument(cellValue));
                }
                grid.Append(">");
                //加入一个选择的checkbox
                grid.AppendFormat("<td><input type='checkbox' name='{2}_ckbrow' id='{2}_ckb{0}' value='{1}'/></td>", rowCnt, HttpUtility.HtmlEncode(cellValue), this._id);
                foreach (eGridViewField field in this.Columns)
                {
                    // Without a format, the raw value's ToString is used, which yields an empty
                    // string for DBNull. With a format, DBNull is caught first so the Convert
                    // calls never see it.
                    if (field.DataFormat.Length == 0)
                    {
                        cellText = row[field.DisplayField].ToString();
                    }
                    else if (Convert.IsDBNull(row[field.DisplayField]))
                    {
                        cellText = "";
                    }
                    else
                    {
                        Object o = row[field.DisplayField];
                        // The format is applied through the .NET type that matches DataType. For
                        // example, Decimal 1234.5 with #,##0.00 gives 1,234.50 under a culture
                        // with comma grouping, and a Date column with yyyy-MM-dd drops the time.
                        // Unlisted types fall back to plain text.
                        switch (field.DataType)
                        {
                            case DbType.Date:
                            case DbType.DateTime:
                            case DbType.Time:
                                cellText = Convert.ToDateTime(o).ToString(field.DataFormat);
                                break;
                            case DbType.Double:
                            case DbType.VarNumeric:
                                cellText = Convert.ToDouble(o).ToString(field.DataFormat);
                                break;
                            case DbType.Decimal:
                                cellText = Convert.ToDecimal(o).ToString(field.DataFormat);
                                break;
                            default:
                                cellText = Convert.ToString(o);
                                break;
                        }
                    }
                    // Link cells are checked first. An empty value shows NullOrEmptyText as
                    // written; otherwise the display value is HTML-encoded, and a non-empty field
                    // Text replaces both.
                    if (field is eGridViewLinkField)
                    {
                        if (cellText.Length == 0)
                        {
                            cellText = field.NullOrEmptyText;
                        }
                        else
                        {
                            cellText = HttpUtility.HtmlEncode(cellText);
                        }
                        // The click argument comes from DataField, not DisplayField, so a link can
                        // show one column while acting on another.
                        grid.AppendFormat("<td><span class='celllink' onclick=\"{0}('{1}')\">{2}</span></td>", ((eGridViewLinkField)field).ClickHandler, JsArgument(Convert.ToString(row[field.DataField])), field.Text.Length > 0 ? field.Text : cellText);
                    }
                    else if (field is eGridViewFileUpload2Field)
                    {
                        // A value such as a.pdf||b.doc yields two links. Empty pieces are skipped
                        // and fileCnt counts only real files, so hidden names are numbered 1 and 2
                        // without gaps.
                        string[] fileArray= cellText.Split('|');//多附件分隔
                        StringBuilder fileLink=new StringBuilder();
                        int fileCnt=0;
                        foreach(string file in fileArray)
                        {
                            if(file.Length>0)
                            {
                                fileCnt++;
                                eGridViewFileUpload2Field fileField=(eGridViewFileUpload2Field)field;
                                // Clicking calls _showFile with UploadPath and the file name
                                // joined by a slash. With HideFileName the label is a numbered
                                // attachment label 30px wide; otherwise it is the encoded file
                                // name at FileNameDisplayWidth.
                                fileLink.AppendFormat("<span class='fileupload' onclick=\"_showFile('{1}/{4}')\" title='{0}' style='width:{3}'>{2}</span>&nbsp;&nbsp;", HttpUtility.HtmlEncode(file), fileField.UploadPath, fileField.HideFileName? string.Format("附件{0}",fileCnt):HttpUtility.HtmlEncode(file),fileField.HideFileName?"30px":fileField.FileNameDisplayWidth, JsArgument(file));
                            }
                        }
                        grid.AppendFormat("<td>{0}</td>",fileLink.ToString());
                    }
                    else
                    {
                        // Only plain cells get the row-click handler; link and attachment cells
                        // keep their own click behaviour.
                        grid.AppendFormat("<td onclick='_onrowclick({0},{1})'>", this._id, rowCnt);
                        // When ClassName is set, the encoded text is wrapped in a div carrying
                        // that class.
                        if (string.IsNullOrEmpty(field.ClassName))
                        {
                            grid.Append(HttpUtility.HtmlEncode(cellText));
                        }
                        else
                        {
                            grid.AppendFormat("<div class=\"{0}\">{1}</div>", field.ClassName, HttpUtility.HtmlEncode(cellText));
                        }
                        grid.Append("</td>");
                    }
                }
                grid.Append("</tr>");
                rowCnt++;
            }
            grid.Append("</table>");
            // 页码
            if (this.AllowPaging && this.PageCount > 1)
            {
                // The page bar shows the first page, up to three pages either side of the current
                // one, and the last page, with ellipses for gaps. For example, 20 pages at page 10
                // gives 1 ... 7 8 9 10 11 12 13 ... 20.
                int minPageIndex = Math.Max(2, PageIndex - 3);
                // Capping at PageCount - 1 keeps the window off the last page, which is appended
                // separately. With 2 pages at page 1 the window is empty and the list becomes 1,
                // 2.
                int maxPageIndex = Math.Min(this.PageCount - 1, PageIndex + 3);
                IList<int> pagerPiece = new List<int>();
                pagerPiece.Add(1);
                for (int i = minPageIndex; i <= maxPageIndex; i++)
                {
                    pagerPiece.Add(i);
                }
                // The last page is appended only if it is not already the final entry, which
                // avoids listing it twice.
                if (this.PageCount > pagerPiece[pagerPiece.Count - 1])
                {
                    pagerPiece.Add(this.PageCount);
                }
                grid.Append("<div>");
                for (int i = 0; i < pagerPiece.Count; i++)
                {
                    // An ellipsis is inserted wherever two consecutive entries skip at least one
                    // number.
                    if (i > 0 && pagerPiece[i] - pagerPiece[i - 1] > 1)
                    {
                        grid.Append("&nbsp;...&nbsp;");
                    }
                    // The current page is shown bold and is not clickable; every other entry calls
                    // the client page() method with its number.
                    if (pagerPiece[i] == PageIndex)
                    {
                        grid.Append("&nbsp;<span><b>[").Append(pagerPiece[i]).Append("]</b></span>&nbsp;");
                    }
                    else
                    {
                        grid.Append(string.Format("&nbsp;<span class='celllink' onclick='{0}.page({1})'>[{1}]</span>&nbsp;", this._id, pagerPiece[i]));
                    }
                }
                grid.Append("</div>");
            }
            return grid.ToString();
        }

        /// <summary>
        /// The single-argument form always loads immediately on the client.
        /// </summary>
        public override void Render(HtmlGenericControl div1)
        {
            Render(div1, true);
        }

        /// <summary>
        /// JavaScript escaping runs first so quotes and backslashes cannot end the quoted JS
        /// string. HTML encoding then covers the attribute around it, and the browser removes that
        /// HTML layer before running the script. Null becomes an empty string.
        /// </summary>
        private static string JsArgument(string value)
        {
            return HttpUtility.HtmlEncode(HttpUtility.JavaScriptStringEncode(value ?? string.Empty));
        }

        public override void RegisterClientScript(System.Web.UI.Page page)
        {
        }
    }
}
