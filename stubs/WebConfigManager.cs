// Stand-in for the maker's WebConfigManager: the default connection string is appSettings "emisdb0".
using System.Web.Configuration;

namespace altaTec.Web
{
    public static class WebConfigManager
    {
        public static string GetDefaultConfigString()
        {
            return WebConfigurationManager.AppSettings["emisdb0"];
        }
    }
}
