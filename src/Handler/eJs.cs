/*
 * Serves the library's client scripts as one response: nine embedded script resources are written
 * back to back in a fixed order with a text/plain content type, and nothing is read from the
 * request.
 */
using altaTec.Web.HtmlControls.Properties;

namespace altaTec.Web.HtmlControls.Handler
{
    class eJs : System.Web.IHttpHandler
    {
        public bool IsReusable
        {
            get { return false; }
        }

        public void ProcessRequest(System.Web.HttpContext context)
        {
            context.Response.ContentType = "text/plain";

            context.Response.Write(Resources.altatec_web_js);
            context.Response.Write(Resources.etab_js);
            context.Response.Write(Resources.edoubleListBox_js);
            context.Response.Write(Resources.eselect_js);
            context.Response.Write(Resources.etoolbar_js);
            context.Response.Write(Resources.egridview_js);
            context.Response.Write(Resources.etreeview_js);
            context.Response.Write(Resources.efileupload_js);
            context.Response.Write(Resources.calendarHHmm_js);
            
        }
    }
}
