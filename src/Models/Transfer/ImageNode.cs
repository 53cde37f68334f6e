/*
 * Plain transfer object carrying four string properties about an app image, with an empty
 * constructor.
 */
namespace LandeTec.Models.Transfer
{
    public class ImageNode
    {
        public string appImage_imageName { set; get; }
        public string appImage_appid { set; get; }
        public string appImage_clientId { set; get; }
        public string appImage_lastUpdate { set; get; }
        public ImageNode()
        {
        }
    }
}
