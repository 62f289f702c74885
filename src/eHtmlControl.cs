/*
 * Base class for the library's HTML controls. It holds the ID, style and class shared by every
 * control, and declares the rendering and script registration that each control implements. Static
 * helpers write the bundled CSS into a page element or register the common script once per page.
 */
using System.Web.UI.HtmlControls;

using System.Runtime.Serialization;
using System.Web.UI;
using System.Web;
using altaTec.Web.HtmlControls.Properties;

namespace altaTec.Web.HtmlControls
{
    /// <summary>
    /// Html控件基类
    /// </summary>
    [DataContract()]
    public abstract class eHtmlControl
    {
        #region ============变量定义============
        /// <summary>
        /// 控件ID
        /// </summary>
        protected string _id = string.Empty;
        #endregion

        #region ============属性定义============

        /// <summary>
        /// 控件ID
        /// </summary>
        [DataMember(Order = 1)]
        public string ID
        {
            // Subclasses use this value as a client-side variable name in their generated scripts,
            // so it has to be usable as a script identifier.
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }

        private string _style;
        [DataMember(Order = 2)]
        public string Style
        {
            get { return _style; }
            set { _style = value; }
        }

        private string _class;
        [DataMember(Order = 3)]
        public string Class
        {
            get { return _class; }
            set { _class = value; }
        }
        #endregion

        #region ============方法定义============

        /// <summary>
        /// 应用样式
        /// </summary>
        public static void ApplyStyle(HtmlGenericControl style)
        {
            style.InnerHtml = Resources.default_css;
        }

        /// <summary>
        /// 根据索引应用样式
        /// </summary>
        public static void ApplyStyle(HtmlGenericControl style, int index)
        {
            // Index 1 selects css1; every other value, such as 0 or -1, falls back to the default
            // stylesheet.
            switch (index)
            {
                case 1:
                    style.InnerHtml = Resources.css1;
                    break;
                default:
                    style.InnerHtml = Resources.default_css;
                    break;
            }
        }


        public abstract void Render(HtmlGenericControl div1);
        
        /// <summary>
        /// 生成html代码
        /// </summary>
        public abstract string Render();

        /// <summary>
        /// 为网页注册js
        /// </summary>
        public abstract void RegisterClientScript(Page page);

        /// <summary>
        /// 通用的js
        /// </summary>
        public static void RegisterCommonClientScript(Page page)
        {
            // Blocks are keyed by type and key, and the key-only check uses the page's type, which
            // matches the registration below. Repeated calls therefore register the script once,
            // and true wraps it in script tags.
            if (!page.ClientScript.IsClientScriptBlockRegistered("altatec_web_js"))
            {
                page.ClientScript.RegisterClientScriptBlock(page.GetType(), "altatec_web_js", Resources.altatec_web_js, true);
            }
        }
        #endregion
    }
}
