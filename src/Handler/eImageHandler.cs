/*
 * Writes an image stored in the assembly resources under the requested name as PNG bytes. A
 * missing name, or any failure, leaves an empty image/png response.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Web;

namespace altaTec.Web.HtmlControls.Handler
{
    /// <summary>
    /// 图像处理器
    /// </summary>
    public class eImageHandler : IHttpHandler
    {
        #region IHttpHandler 成员
        public bool IsReusable
        {
            get { return false; }
        }

        public void ProcessRequest(HttpContext context)
        {
            string resName = context.Request["name"];
            try
            {
                if (!string.IsNullOrEmpty(resName))
                {
                    context.Response.ContentType = "image/png";
                    System.IO.MemoryStream mem = new System.IO.MemoryStream();
                    // For an unknown name GetObject returns null. Save then throws, and the empty
                    // catch swallows the exception.
                    Image imageResource = (Image)Properties.Resources.ResourceManager.GetObject(resName);
                    imageResource.Save(mem, System.Drawing.Imaging.ImageFormat.Png);
                    context.Response.BinaryWrite(mem.ToArray());
                    imageResource.Dispose();
                    mem.Close();
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion
    }
}
