/*
 * Provides one lazily created shared UserIconManager through Instance; the class holds no other
 * state or behavior.
 */
namespace LandeTec.Application
{
    public class UserIconManager
    {
        private static UserIconManager _instance;

        public static UserIconManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new UserIconManager();
                }
                return _instance;
            }
        }
    }
}
