/*
 * Sends the stylesheet stored in the assembly's Resources.default_css as a text/css response, so
 * pages can link to this handler in place of a static file.
 */
using System.Web;
using altaTec.Web.HtmlControls.Properties;

namespace altaTec.Web.HtmlControls.Handler
{
    /// <summary>
    /// 默认样式处理程序
    /// </summary>
    public class eStyle : IHttpHandler
    {
        #region IHttpHandler 成员

        public bool IsReusable
        {
            get { return false; }
        }

        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/css";
            context.Response.Write(Resources.default_css);
        }

        #endregion
    }
}
