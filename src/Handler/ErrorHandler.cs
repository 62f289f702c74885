/*
 * Answers every request routed to it with a fixed HTML page reporting a wrong submitting page; it
 * reads nothing from the request and sets no status code.
 */
using System.Web;

namespace altaTec.Web.HtmlControls.Handler
{
    class ErrorHandler : IHttpHandler
    {

        public bool IsReusable
        {
            get { return false; }
        }

        public void ProcessRequest(HttpContext context)
        {
            context.Response.Write("<html>");
            context.Response.Write("<body>");
            context.Response.Write("<h1>error:错误的提交页面！</h1>");
            context.Response.Write("</body>");
            context.Response.Write("</html>");
        }

    }
}
