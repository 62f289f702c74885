/*
 * Holds three independent page-building helpers. eTreeNode is a serializable data holder for tree
 * items, with an index that falls back to its parent's. eFormStorer builds up a DataTable schema
 * whose columns carry the names of the form controls they map to. Apply then encrypts that schema
 * into a hidden field and redirects the form's post into a hidden iframe aimed at a handler.
 * eDatePicker turns a date and format into a read-only text input that a client-side calendar
 * script drives.
 */
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using altaTec.Data;
using altaTec.Json;
using altaTec.Security;

namespace altaTec.Web.HtmlControls
{
    /// <summary>
    /// 树节点
    /// </summary>
    [Serializable]
    public class eTreeNode
    {
        private string _parentId;
        /// <summary>
        /// 上级Id，用于加载子节点
        /// </summary>
        public string ParentId
        {
            get { return this._parentId; }
            set { this._parentId = value; }
        }

        private object _tag;
        public object Tag { get { return this._tag; } set { this._tag = value; } }

        private string _iconKey;
        public string ImageKey { get { return this._iconKey; } set { this._iconKey = value; } }

        private int _sortprop;
        public int Sort { get { return this._sortprop; } set { this._sortprop = value; } }


        private string _text = string.Empty;
        private string _id = string.Empty;
        /// <summary>
        /// Holds a complete JavaScript call expression built by AddEventListener rather than a bare
        /// function name. Assigning ClientEventHandler replaces it verbatim.
        /// </summary>
        private string _eventHandler = string.Empty; 
        private string _dbIndex=string.Empty;
        public string ID{get{return _id;}set{_id=value;}}
        /// <summary>
        /// Name is an alias of ID: both read and write the same _id field, so setting one changes
        /// the other.
        /// </summary>
        public string Name { get { return _id; } set { _id = value; } }
        public string Text { get { return _text; } set { _text = value; } }
        public string ClientEventHandler { get { return _eventHandler; } set { _eventHandler = value; } }
        /// <summary>
        /// Unlike the one- and two-argument constructors, this leaves the parent id empty rather
        /// than using the default root key.
        /// </summary>
        public eTreeNode()
            : this(string.Empty, string.Empty, string.Empty)
        {
        }		
		/// <summary>
		/// Normalises to a non-negative integer string or empty: "5" stays "5", "007" becomes "7",
		/// and "-1", "abc" and null all become empty.
		/// </summary>
		public string DbIndex
		{
			get{return _dbIndex;}
			set{
				int index=0;
				if(!int.TryParse(value,out index))
				{
					_dbIndex=string.Empty;
				}
				else
				{
					_dbIndex=index<0?string.Empty:Convert.ToString(index);
				}
			}
		}
		
        /// <summary>
        /// Uses the text as both id and display text, and places the node under
        /// eTreeView.c_defaultRootNodeKey.
        /// </summary>
        public eTreeNode(string text)
            : this(eTreeView.c_defaultRootNodeKey, text, text)
        {
        }
        private string _parentDbIndex;
        public string ParentDbIndex { get { return this._parentDbIndex; } set { this._parentDbIndex = value; } }
		/// <summary>
		/// Falls back to the parent's index when the node has none. For example, DbIndex "" with
		/// ParentDbIndex "3" yields "3"; if both are empty the result is empty.
		/// </summary>
		public string LinealDbIndex
		{
		    get{ return string.IsNullOrEmpty(DbIndex)?ParentDbIndex:DbIndex; }
		}
        public eTreeNode(string id, string text)
            : this(eTreeView.c_defaultRootNodeKey, id, text)
        {
        }

        /// <summary>
        /// DbIndex is assigned through its property, so even here it passes through the integer
        /// normalisation. ImageKey, Sort and IsLeaf start as empty, 0 and false.
        /// </summary>
        public eTreeNode(string parentId, string id, string text)
        {            
            _text = text;
            _id = id;
            this.ImageKey = string.Empty;
            this._sortprop = 0;
            this._parentId = parentId;
            this._isLeaf = false;
            this.DbIndex = string.Empty;
            this.ParentDbIndex = string.Empty;
        }
        private bool _isLeaf;
        public bool IsLeaf { get { return this._isLeaf; } set { this._isLeaf = value; } }
        /// <summary>
        /// 添加客户端事件
        /// </summary>
        /// <param name="functionName"></param>
        /// <param name="args"></param>
        public void AddEventListener(string functionName, params object[] args)
        {
            // Builds a comma-separated argument list: strings are JavaScript-escaped and wrapped
            // in single quotes, other values use their string form, and null becomes the literal
            // null. For example, ("open", "a'b", 3, null) gives open('a\'b',3,null).
            StringBuilder argbuilder = new StringBuilder();
            foreach (object arg in args)
            {
                if (arg is string)
                {
                    argbuilder.Append("'").Append(HttpUtility.JavaScriptStringEncode((string)arg)).Append("',");
                    continue;
                }
                argbuilder.Append(arg ?? "null").Append(",");
            }
            // TrimEnd drops the trailing comma left by the loop; with no arguments the result is
            // functionName().
            _eventHandler = string.Format("{0}({1})", functionName, argbuilder.ToString().TrimEnd(','));
        }
    }

    /// <summary>
    /// form表单提交数据内存表结构时使用
    /// <code>
    /// lu.Debug = false;
    /// lu.AddColumn("cCountryCode", typeof(string),"txtCountryCode", "国家编码");
    /// lu.AddColumn("cCountryName", typeof(string), "txtCountryName", "国家名称");            
    /// lu.AddColumn("cCountryNickName", typeof(string), "txtCountryNickName", "国家别名");
    /// lu.AddColumn("cCurrencyCode", typeof(string), "lookHidden|txtCurrencyCode", "结算币别");
    /// lu.AddColumn("cCurrencyName", typeof(string), "txtCurrencyName", "结算币别名称");
    /// lu.Apply(form1);
    /// </code>
    /// </summary>
    [DataContract]
    public class eFormStorer
    {
        /// <summary>
        /// 控件名称
        /// </summary>
        public const string c_control_name = "_ctrlName";
        /// <summary>
        /// 数据包名称
        /// </summary>
        public const string c_schema_name = "_schema001";

        /// <summary>
        /// dataTable结构
        /// </summary>
        [DataMember(Order = 1)]
        protected DataTable _table = new DataTable("table1");
        /// <summary>
        /// 调试
        /// </summary>
        public bool Debug
        {
            get { return _debug; }
            set { _debug = value; }
        }
        /// <summary>
        /// 数据库连接字符串键
        /// </summary>
        public string DbConfigString
        {
            get { return _dbConfig; }
            set { _dbConfig = value; }
        }
        /// <summary>
        /// 当保存完成后服务器将结果返回时客户端回调函数名称
        /// </summary>
        public string SaveCompletedEventHandler
        {
            get { return _saveCompletedEvent; }
            set { _saveCompletedEvent = value; }
        }


        /// <summary>
        /// _dbConfig and _saveCompletedEvent are data members and travel in the encrypted payload.
        /// _debug is not, so it only affects how Apply builds the iframe.
        /// </summary>
        [DataMember(Order = 2)]
        private string _dbConfig = "";
        private bool _debug = false;

        /// <summary>
        /// 数据保存后执行的JS函数名
        /// </summary>
        [DataMember(Order = 3)]
        string _saveCompletedEvent = string.Empty;

        /// <summary>
        /// 表结构
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="primaryKey"></param>
        public eFormStorer(string tableName, string primaryKey)
        {
            // The primary key becomes a string column whose control name and caption equal its
            // column name. Calling AddColumn again with that name later updates the column in
            // place rather than adding a second one.
            this._table.TableName = tableName;
            this.AddColumn(primaryKey);
            // Setting the key array here is what lets the PrimaryKey and PrimaryKeyName properties
            // read element 0 without failing.
            this._table.PrimaryKey = new DataColumn[] { this._table.Columns[primaryKey] };
        }
        /// <summary>
        /// table数据
        /// </summary>
        public DataTable Table
        {
            get
            {
                return this._table;
            }
        }
        /// <summary>
        /// 表名
        /// </summary>
        public string TableName
        {
            get { return this._table.TableName; }
            set { this._table.TableName = value; }
        }
        /// <summary>
        /// 获取列集合
        /// </summary>
        public DataColumnCollection Columns
        {
            get
            {
                return _table.Columns;
            }
        }
        /// <summary>
        /// 获取主键
        /// </summary>
        public DataColumn PrimaryKey
        {
            get { return _table.PrimaryKey[0]; }
        }
        /// <summary>
        /// 获取主键名称
        /// </summary>
        public string PrimaryKeyName { get { return _table.PrimaryKey[0].ColumnName; } }
        /// <summary>
        /// 添加字段
        /// </summary>
        /// <param name="columnName"></param>
        public void AddColumn(string columnName)
        {
            // Each shorter overload fills in defaults and ends in the five-argument form: string
            // type, control name equal to the column name, caption equal to the column name, nulls
            // allowed.
            this.AddColumn(columnName, typeof(String));
        }
        /// <summary>
        /// 添加字段
        /// </summary>
        /// <param name="columnName"></param>
        /// <param name="dataType"></param>
        public void AddColumn(string columnName, Type dataType)
        {
            this.AddColumn(columnName, dataType, columnName);
        }

        /// <summary>
        /// 添加列数据字段默认允许为空
        /// </summary>
        /// <param name="columnName"></param>
        /// <param name="dataType"></param>
        /// <param name="controlName">控件名称pageid.controlname</param>
        public void AddColumn(string columnName, Type dataType, string controlName)
        {
            this.AddColumn(columnName, dataType, controlName, columnName);
        }
        /// <summary>
        /// 添加列数据字段默认允许为空
        /// </summary>
        /// <param name="columnName"></param>
        /// <param name="dataType"></param>
        /// <param name="controlName">控件名称pageid.controlname</param>
        /// <param name="columnDesc">列中文描述</param>
        public void AddColumn(string columnName, Type dataType, string controlName, string columnDesc)
        {
            AddColumn(columnName, dataType, controlName, columnDesc, true);
        }
        /// <summary>
        /// 添加列数据
        /// </summary>
        /// <param name="columnName"></param>
        /// <param name="dataType"></param>
        /// <param name="controlName">控件名称pageid.controlname</param>
        /// <param name="columnDesc">列中文描述</param>
        /// <param name="allowDBNull">是否为空</param>
        public void AddColumn(string columnName, Type dataType, string controlName, string columnDesc, bool allowDBNull)
        {
            // An existing column is updated instead of re-added, so repeating a name overwrites
            // its type, caption, nullability and control name. The control name is kept in the
            // column's extended properties under c_control_name.
            if (this._table.Columns.Contains(columnName))
            {
                this._table.Columns[columnName].DataType = dataType;
                this._table.Columns[columnName].Caption = columnDesc;
                this._table.Columns[columnName].AllowDBNull = allowDBNull;
                // The Contains check is needed because adding a key that is already present to
                // ExtendedProperties throws.
                if (this._table.Columns[columnName].ExtendedProperties.Contains(c_control_name))
                {
                    this._table.Columns[columnName].ExtendedProperties[c_control_name] = controlName;
                }
                else
                {
                    this._table.Columns[columnName].ExtendedProperties.Add(c_control_name, controlName);
                }
            }
            else
            {
                DataColumn dc = new DataColumn(columnName, dataType);
                dc.Caption = columnDesc;
                dc.ExtendedProperties.Add(c_control_name, controlName);
                dc.AllowDBNull = allowDBNull;
                this._table.Columns.Add(dc);
            }
        }

        /// <summary>
        /// 输出Json 表示形式
        /// </summary>
        /// <returns></returns>
        public override string  ToString()
        {
            // Serializes the data members (table schema, connection key and callback name) with
            // altaTec.Json.Serialization, then encrypts the result with eDESCryptography. Anything
            // that stringifies this object therefore gets the encrypted text.
            eDESCryptography des = new eDESCryptography();
            
            return des.Encrypt(altaTec.Json.Serialization.Serialize<eFormStorer>(this));
        }
        /// <summary>
        /// 注册
        /// </summary>
        /// <param name="form1"></param>
        public void Apply(HtmlForm form1)
        {
            // The hidden field stores the ToString snapshot taken at this moment, so every
            // AddColumn call and property change must come before Apply.
            HiddenField h = new HiddenField();
            h.ID = c_schema_name;
            h.Value = ToString();
            form1.Controls.Add(h);

            // The iframe is named after the form, e.g. form1 gives form1_ifrm. Pointing the form's
            // Target at that name makes the post load into the iframe instead of replacing the
            // page.
            string target = string.Format("{0}_ifrm", form1.ID);
            HtmlGenericControl f = new HtmlGenericControl();
            f.TagName = "iframe";
            f.ID = target;
            f.Attributes.Add("name", f.ID);
            f.Attributes.Add("src", "");
            // With Debug on, the iframe stays visible so the handler's response can be seen.
            if (!this._debug)
            {
                f.Attributes.Add("style", "display:none;");
            }
            // The iframe is added to the page rather than the form, so form1.Page must already be
            // set, meaning the form must already sit in a page's control tree.
            form1.Page.Controls.Add(f);
            form1.Target = target;
            // This is a relative path, resolved against the current page's URL when the form
            // posts.
            form1.Action = "-eFormStorerHandler.ashx";
        }
    }
    

    /// <summary>
    /// 日期拾取器
    /// </summary>
    public class eDatePicker
    {
        /// <summary>
        /// The default format includes the time; Text applies whatever DateFormat currently holds
        /// to _value.
        /// </summary>
        private string _dateFormat = "yyyy-MM-dd HH:mm";
        public string ID { get; set; }
        public int BeginYear { get; set; }
        public int EndYear { get; set; }
        public string Style { get; set; }
        /// <summary>
        /// Defaults to the moment the picker was constructed, not the moment it is rendered.
        /// </summary>
        private DateTime _value = DateTime.Now;
        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="controlId">控件的ID</param>
        public eDatePicker(string controlId)
        {
            this.ID = controlId;
            // For a current year Y, the selectable range defaults to Y-10 through Y+10.
            this.BeginYear = DateTime.Today.Year - 10;
            this.EndYear = DateTime.Today.Year + 10;
            this.Style = "width:110px;border:1px solid #718BB7;";
            this.IsEmptyValue = false;
        }
        public DateTime Value { get { return _value; } set { _value = value; } }
        public bool IsEmptyValue { get; set; }
        /// <summary>
        /// 日期格式 yyyy-MM-dd HH:mm
        /// </summary>
        public string DateFormat
        {
            get { return _dateFormat; }
            set { _dateFormat = value; }
        }
        /// <summary>
        /// 获取文本显示
        /// </summary>
        public string Text
        {
            get { return _value.ToString(_dateFormat); }
        }
        /// <summary>
        /// 渲染到div 文本要渲染到div
        /// </summary>
        /// <param name="div1"></param>
        /// <b>示例:</b>
        /// <code>
        /// <div id="div1" runat="server"></div>
        /// HtmlGenericControl div1 = new HtmlGenericControl();
        /// altaTec.Web.HtmlControls.eDatePicker dtPicker = new altaTec.Web.HtmlControls.eDatePicker("txtDate");
        /// dtPicker.BeginYear = DateTime.Now.Year - 5;
        /// dtPicker.EndYear = DateTime.Now.Year + 20;
        /// dtPicker.Value = DateTime.Now;
        /// dtPicker.DateFormat = "yyyy-MM-dd";
        /// dtPicker.Render(div1);
        /// </code>
        public void Render(HtmlGenericControl div1)
        {
            // The text box goes into the div, but the script element, which binds the document's
            // onclick to hideCalendar(), is appended to the page itself. Each call adds another
            // such script.
            HtmlInputText txt = CreateTextBox();
            div1.Controls.Add(txt);
            HtmlGenericControl script = new HtmlGenericControl("script");
            script.Attributes.Add("event", "onclick()");
            script.Attributes.Add("for", "document");
            script.InnerHtml = "hideCalendar()";
            div1.Page.Controls.Add(script);
        }
        /// <summary>
        /// 获取组件的HTML字符串
        /// </summary>
        /// <returns></returns>
        public string GetHTML()
        {
            // Unlike Render, this produces only the text box markup: no hideCalendar script is
            // emitted and no page is needed.
            HtmlInputText txt = CreateTextBox();
            System.IO.StringWriter sw = new System.IO.StringWriter();
            HtmlTextWriter writer = new HtmlTextWriter(sw);
            txt.RenderControl(writer);
            return sw.ToString();
        }
        /// <summary>
        /// 创建文本编辑控件
        /// </summary>
        /// <returns></returns>
        private HtmlInputText CreateTextBox()
        {
            HtmlInputText txt = new HtmlInputText();
            txt.ID = this.ID;
            txt.MaxLength = 10;
            txt.Attributes.Add("onclick", string.Format("showCal({0})", this.ID));
            // Read-only, so the value cannot be typed in and is only changed by client script.
            txt.Attributes.Add("readonly", "readonly");
            if (!string.IsNullOrEmpty(this.Style))
            {
                txt.Attributes.Add("style", this.Style);
            }
            // Because _value is a DateTime and can never be null, IsEmptyValue is how the box
            // renders blank.
            if (!IsEmptyValue)
            {
                txt.Value = this.Text;
            }
            else
            {
                txt.Value = "";
            }
            return txt;
        }
    }
}
