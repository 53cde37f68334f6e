/*
 * One entry from the server's update list; both markers are compared as plain strings.
 */
namespace LandeTec.Application
{
    public class RemoteUpdateNode
    {
        public string urlDate;
        public string updateContent;
                
    }
}
