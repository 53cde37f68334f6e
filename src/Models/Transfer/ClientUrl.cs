/*
 * Plain data record filled by JSON deserialization of the client endpoint list in
 * Operations.GetClientUrls.
 */
namespace LandeTec.Models.Transfer
{
    public class ClientUrl
    {
        public string URL;
        public string urlname;
        public string app_id;
        public string app_version;
        public string isDefult;
        public int servertype;
        public string color;
    }
}
