/*
 * Offers one method that does no work and returns true on every call.
 */
namespace LandeTec.Application
{


    public class ApplicationSwitchManager
    {
        
        
        public bool FeatchApplicationData()
        {
        
            return true;
        }

    }
}
