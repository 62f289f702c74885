namespace altaTec.Web.HtmlControls.Properties
{
    /// <summary>
    /// 脚本、样式及图片资源
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("altaTec.Web.HtmlControls.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static string altatec_web_js { get { return ResourceManager.GetString("altatec_web_js"); } }
        internal static string etab_js { get { return ResourceManager.GetString("etab_js"); } }
        internal static string edoubleListBox_js { get { return ResourceManager.GetString("edoubleListBox_js"); } }
        internal static string eselect_js { get { return ResourceManager.GetString("eselect_js"); } }
        internal static string etoolbar_js { get { return ResourceManager.GetString("etoolbar_js"); } }
        internal static string egridview_js { get { return ResourceManager.GetString("egridview_js"); } }
        internal static string etreeview_js { get { return ResourceManager.GetString("etreeview_js"); } }
        internal static string efileupload_js { get { return ResourceManager.GetString("efileupload_js"); } }
        internal static string calendarHHmm_js { get { return ResourceManager.GetString("calendarHHmm_js"); } }
        internal static string default_css { get { return ResourceManager.GetString("default_css"); } }
        internal static string css1 { get { return ResourceManager.GetString("css1"); } }
    }
}
