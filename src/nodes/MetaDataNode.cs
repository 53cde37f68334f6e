/*
 * Data record for one metadata entry, filled by JSON deserialization in
 * Operations.GetApplicationMetaData.
 */
using System;

namespace LandeTec.nodes
{
    public class MetaDataNode
    {
        public String metaApp;
        public String metaAppName;
        public String metaPage;
        public String metaTag;
        public String metaAction;
        public String metaDisplay;
        public String metaData_data;
        public String metaData_lastUpdate;
    }
}
