/*
 * Keeps the shared DatabaseHelper instance in a field; the constructor does nothing.
 */
using Serilog;
using LandeTec.Database;

namespace LandeTec.GarneLorMods
{
    public class PreLoad
    {
        DatabaseHelper Database = DatabaseHelper.Instance;
        public PreLoad()
        {

        }
    }
}
