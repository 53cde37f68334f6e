/*
 * Record describing an installable app and one of its pages. isValid reports whether the required
 * fields are filled.
 */
namespace LandeTec.nodes
{
    public class InstallAppNode
    {
        public string appList_id;
        public string appList_name;
        public string appList_description;
        public string page_id;
        public string page_server;
        public string page_version;
        public string page_idclient;
        public string page_name;
        public string page_page;
        public string appList_appList_id;
        public string config;
        public string pages_lastUpdate;

        /// <summary>
        /// False when any of the ten checked fields is empty or whitespace; config and
        /// pages_lastUpdate are not checked. The fields start as null, so an unset checked field
        /// throws from Trim instead of returning false.
        /// </summary>
        public bool isValid()
        {
            bool ret = true;
            ret = string.IsNullOrEmpty(appList_id.Trim()) ? false : ret;
            ret = string.IsNullOrEmpty(appList_name.Trim()) ? false : ret;
            ret = string.IsNullOrEmpty(appList_description.Trim()) ? false : ret;
            ret = string.IsNullOrEmpty(page_id.Trim()) ? false : ret;
            ret = string.IsNullOrEmpty(page_server.Trim()) ? false : ret;
            ret = string.IsNullOrEmpty(page_version.Trim()) ? false : ret;
            ret = string.IsNullOrEmpty(page_idclient.Trim()) ? false : ret;
            ret = string.IsNullOrEmpty(page_name.Trim()) ? false : ret;
            ret = string.IsNullOrEmpty(page_page.Trim()) ? false : ret;
            ret = string.IsNullOrEmpty(appList_appList_id.Trim()) ? false : ret;
            return ret;
        }




    }
}
