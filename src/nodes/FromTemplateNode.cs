/*
 * Plain records for a template and for one metadata entry of a template. Every field starts as an
 * empty string rather than null.
 */
namespace LandeTec.nodes
{
    public class FromTemplateNode
    {

        public string ft_name = "";
        public string ft_template = "";
        public string ft_page = "";
        public string ft_lastUpdate = "";
        public string ft_app = "";



    }

    public class FromTemplateMetaDataNode
    {

        public string ftm_appName = "";
        public string ftm_templateName = "";
        public string ftm_tag = "";
        public string ftm_display = "";
        public string ftm_data = "";
        public string ftm_lastUpdate = "";
        public string ftm_app = "";

    }
}
