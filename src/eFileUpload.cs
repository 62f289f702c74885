/*
 * Defines a file upload control that renders a form, a hidden iframe and a startup script, and
 * embeds its own state encrypted in a hidden field. That state holds the connection string plus
 * the table, field, row condition and size limit set through SaveTo and MaxSize.
 * eFileUploadHandler and eFileUploadHandler2 decrypt it to learn where to write and read the file.
 * SaveTo therefore has to be called before Render for the handlers' SQL to name a target.
 */
using System;
using System.Text;

using System.Web.UI.HtmlControls;
using System.Web.UI;
using System.Web;
using System.Web.SessionState;
using System.Runtime.Serialization;
using altaTec.Security;
using altaTec.Json;

namespace altaTec.Web.HtmlControls
{
    [DataContract()]
    public class eFileUpload : eHtmlControl
    {
        #region ============变量定义============

        /// <summary>
        /// When true, the result iframe is shown so the handler's script response can be seen; the
        /// field carries no DataMember and is outside the contract.
        /// </summary>
        public bool Debug
        {
            get { return _debug; }
            set { _debug = value; }
        }
        private bool _debug = false;

        /// <summary>
        /// 添加按钮图片
        /// </summary>
        private string _addButtonImage = "-eImageHandler.ashx?name=time";


        private string _DbConfigString;

        [DataMember(Order = 2)]
        //存储信息
        private string _tableName = "";
        [DataMember(Order = 3)]
        private string _fieldName = "";
        [DataMember(Order = 4)]
        private string _where = "";

        /// <summary>
        /// Upload limit in thousands of bytes, since eFileUploadHandler multiplies it by 1000.
        /// </summary>
        [DataMember(Order = 5)]
        //文件修改信息
        private int _maxSize = 1000;
        #endregion

        #region ============构造器============
        public eFileUpload(string id)
        {
            _id = id;
        }
        #endregion

        #region ============属性定义============
        /// <summary>
        /// 序列化绑定的字段
        /// </summary>
        [DataMember(Order = 1)]
        public string DbConfigString
        {
            get { return _DbConfigString; }
            set { _DbConfigString = value; }
        }

        public void SaveTo(string tableName, string fieldName, string where)
        {
            this._tableName = tableName;
            this._fieldName = fieldName;
            this._where = where.Trim();
            // A leading where keyword is removed together with the one character after it, because
            // the handlers add their own where. For example, ' where id=1 ' trims to 'where id=1'
            // and becomes 'id=1'.
            if (_where.StartsWith("where", StringComparison.CurrentCultureIgnoreCase)) { _where = _where.Substring("where".Length + 1); }
        }

        public string TableName
        {
            get { return _tableName; }
        }

        public string FieldName
        {
            get { return _fieldName; }

        }
        public string Where
        {
            get { return _where; }
        }

        public int MaxSize
        {
            get { return _maxSize; }
            set { _maxSize = value; }
        }

        #endregion

        public override void RegisterClientScript(Page page)
        {
        }

        public override void Render(HtmlGenericControl div1)
        {
            div1.InnerHtml = Render();
        }

        public override string Render()
        {
            StringBuilder html = new StringBuilder();


            // The form posts multipart data to eFileUploadHandler and targets the iframe below, so
            // the handler's script reply runs there instead of replacing the page.
            html.AppendFormat("<form name='{0}_form1' enctype=\"multipart/form-data\" method='post' action='-eFileUploadHandler.ashx' target='{0}_ifrm'>", this._id);
            html.AppendFormat("<span><a href=\"javascript:void(0);\" class=\"files\" id=\"idFile\"><input type=\"file\" id=\"myFile\" name=\"myFile\" onchange=\"{0}.upload()\" /></a></span>", this._id);
            html.AppendFormat("<div style='white-space:nowrap;'><span id='{0}_filename' class='fileupload-filename'></span><img src='-eImageHandler.ashx?name=delete' id='{0}_btndelete' onclick='{0}.clear()' style='cursor:pointer;'/></div>", this._id);
            eDESCryptography ec = new eDESCryptography();
            // The hidden _object field is the encrypted serialization of this control; it is sent
            // with each upload and is the handler's only source of settings.
            html.AppendFormat("<input type='hidden' name='_object' id='{1}_object' value=\"{0}\"/>", ec.Encrypt(Serialization.Serialize(this)), this._id);
            html.Append("</form>");


            html.AppendFormat("<iframe id='{0}_ifrm' name='{0}_ifrm' src='' style='display:{1}'></iframe>", this._id,_debug?"block":"none");

            //js
            html.AppendLine("<script type='text/javascript'>")
                .AppendLine("//<![CDATA[")
                .AppendFormat("var {0} = new eFileUpload('{0}');", this.ID).AppendLine()
                .AppendFormat("{0}.load();", this.ID).AppendLine()
                .AppendLine("//]]>")
                .AppendLine("</script>");
            return html.ToString();
        }
    }
}
