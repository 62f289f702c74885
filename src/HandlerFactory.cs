/*
 * Picks the handler class by reflection from the request's file name and creates a new instance. A
 * name that does not resolve falls back to ErrorHandler.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.IO;
using System.Drawing.Imaging;
using altaTec.Json;
using altaTec.Data;
using altaTec.Security;

namespace altaTec.Web.HtmlControls
{
    public class HandlerFactory : IHttpHandlerFactory
    {
        #region IHttpHandlerFactory 成员
        public IHttpHandler GetHandler(HttpContext context, string requestType, string url, string pathTranslated)
        {
            string fileName = Path.GetFileNameWithoutExtension(context.Request.Path);
            // For example, "-eGridViewHandler.ashx" becomes "eGridViewHandler". TrimStart removes
            // every leading hyphen.
            string className = fileName.TrimStart('-');
            string handlerName = string.Format("altaTec.Web.HtmlControls.Handler.{0}", className);

            try
            {
                // Without an assembly name, Type.GetType searches only the calling assembly and
                // mscorlib.
                Type t = Type.GetType(handlerName, true);
                return (IHttpHandler)Activator.CreateInstance(t);
            }
            catch (Exception)
            {
                return new Handler.ErrorHandler();
            }
        }

        public void ReleaseHandler(IHttpHandler handler)
        {
        }
        #endregion
    }
}
