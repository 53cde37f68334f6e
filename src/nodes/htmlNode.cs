/*
 * Holds a named HTML item's type, data and update string; fields start empty.
 */
namespace LandeTec.nodes
{
    public class htmlNode
    {
        public string appHTML_name = "";
        public string appHTML_type = "";
        public string appHTML_data = "";
        public string appHTML_lastUpdated = "";
    }
}
