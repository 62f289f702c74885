/*
 * Renders a drop-down list as an empty select element plus a script that creates a client eSelect
 * object, gives it the options and selected value, and calls its load. Options are added on the
 * server through Items and turned into script literals only at render time.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Web.UI.WebControls;
using System.Web.UI;
using System.Web;
using System.Web.SessionState;
using altaTec.Web.HtmlControls.Properties;

namespace altaTec.Web.HtmlControls
{
    public class eSelect : eHtmlControl
    {
        #region ============变量及属性定义============
        private string _value;
        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }

        /// <summary>
        /// Items exposes this list directly, so items must be added before Render for them to
        /// appear in the output.
        /// </summary>
        private IList<ListItem> _items = new List<ListItem>();
        #endregion

        #region ============构造器定义============
        public eSelect(string id)
        {
            this._id=id;
        }
        #endregion

        /// <summary>
        /// options属性
        /// </summary>
        /// <returns>Options</returns>
        public string Options
        {
            get
            {
                StringBuilder options = new StringBuilder();
                foreach (ListItem item in _items)
                {
                    // Both parts are escaped for a JavaScript string, so quotes inside them stay
                    // within the single-quoted literals. Items ('A','1') and ('B','2') yield
                    // {'text':'A','value':'1'},{'text':'B','value':'2'} once the trailing comma is
                    // trimmed, and no items yield an empty string.
                    options.AppendFormat("{{'text':'{0}','value':'{1}'}},",HttpUtility.JavaScriptStringEncode(item.Text),HttpUtility.JavaScriptStringEncode(item.Value));
                }
                return options.ToString().TrimEnd(',');
            }
        }

        /// <summary>
        /// 项集合
        /// </summary>
        /// <returns>Options</returns>
        public IList<ListItem> Items
        {
            get
            {                
                return _items;
            }
        }

        #region ============方法定义============

        #region ============前端html输出============

        public override void Render(System.Web.UI.HtmlControls.HtmlGenericControl div1)
        {
            div1.InnerHtml = this.Render();
        }

        /// <summary>
        /// 生成html代码
        /// </summary>
        public override string Render()
        {
                StringBuilder sb = new StringBuilder();
                // Style and class attributes are written only when set, and the element starts
                // without any options.
                sb.AppendFormat("<select id='{0}' name='{0}' {1} {2}>", this._id,
                    string.IsNullOrEmpty(this.Style) ? "" : string.Format("style='{0}'", this.Style),
                    string.IsNullOrEmpty(this.Class) ? "" : string.Format("class='{0}'", this.Class));
                sb.Append("</select>");

                sb.AppendLine("<script type='text/javascript'>")
                .AppendLine("//<![CDATA[")
                .AppendFormat("var {0}=new eSelect('{0}');", _id).AppendLine()
                .AppendFormat("{0}.options = [{1}];", _id, Options).AppendLine()
                .AppendFormat("{0}.value =\"{1}\";", _id, HttpUtility.JavaScriptStringEncode(Value))
                .AppendFormat("{0}.load();", _id)
                .AppendLine("//]]>")
                .AppendLine("</script>");

                return sb.ToString();
        }
        #endregion

        /// <summary>
        /// 为网页注册js
        /// </summary>
        public override void RegisterClientScript(Page page)
        {
            // Registration is keyed by this control's type and a fixed key, so several eSelect
            // controls on one page add the script once.
            if (!page.ClientScript.IsClientScriptBlockRegistered("_altatec_web_htmlcontrols_eselect_js"))
            {
                page.ClientScript.RegisterClientScriptBlock(this.GetType(), "_altatec_web_htmlcontrols_eselect_js", Resources.eselect_js, true);
            }
        }
        #endregion
    }
}
