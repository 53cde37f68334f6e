/*
 * Record deserialized from the quick-modes JSON list by Operations.GetQuickModes.
 */
using System;
namespace LandeTec.nodes
{
    class QuickMode
    {
        public String mod_name;
        public String mod_data;
        public String mode_timestamp;
    }
}
