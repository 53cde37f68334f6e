/*
 * Keeps a MetaData and the shared DatabaseHelper instance; update has an empty body, so calling it
 * has no effect.
 */
using LandeTec.Database;

namespace LandeTec.Ui.Dynamic
{
    class MetaUpdate
    {
        private MetaData meta;
        private DatabaseHelper helper = DatabaseHelper.Instance;
        public MetaUpdate(MetaData Meta)
        {
            this.meta = Meta;
        }
        public void update()
        {

        }
    }
}
