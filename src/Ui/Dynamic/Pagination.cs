/*
 * Keeps a list of rows, each a string dictionary, in two collections. RawNodes holds every row
 * received, and Nodes is the view handed out: either the same dictionary as RawNodes or a filtered
 * copy built by FilterBy. Rows are keyed by consecutive integers from 0. IndexNode names the field
 * used both to skip duplicate rows and to report the last row's id through LastOid.
 * AddNodes(newNodes, lastVoid) appends a page only when its last id differs from the caller's.
 */
using System;
using System.Collections.Generic;
using LandeTec.nodes;
using System.Linq;
using LandeTec.Ui.Controls;

namespace LandeTec.Ui.Dynamic
{
    public class Pagination
    {
        public string LastOid
        {
            get
            {
                return GetLastVoid(); ;
            }
        }

        public Dictionary<int, Dictionary<string, string>> Nodes
        {
            get
            {
                return GetNodes();
            }
            protected set
            {
                _nodes = value;
            }
        }
        public string PaginationKey { get; protected set; } = "paginationVoid";
        public string IndexNode { get; private set; } = "oid";
        private Dictionary<int, Dictionary<string, string>> _nodes = new Dictionary<int, Dictionary<string, string>>();
        Dictionary<int, Dictionary<string, string>> RawNodes = new Dictionary<int, Dictionary<string, string>>();

        private bool _cache = true;
        private bool _append = true;
        private string _back;
        private string _forwared;
        public bool IsBeaconSource = false;
        public object LastItem { get; set; }
        public bool IsPagination { get; protected set; }

        public Dictionary<int, int> GroupByOrder { get; protected set; } = new Dictionary<int, int>();

        /// <summary>
        /// Maps each item id to its running position across all groups, so groups [[7, 3], [9]]
        /// give {7:0, 3:1, 9:2}. A repeated id makes Dictionary.Add throw ArgumentException.
        /// </summary>
        internal void UpdateGroupByOrder(GroupedListViewDataModel[] groupItems)
        {
            GroupByOrder = new Dictionary<int, int>();
            int _count = 0;
            for(int group = 0;group< groupItems.Length;group++)
            {
                foreach (WrappedSelection<ListViewData> selection in groupItems[group])
                {
                    GroupByOrder.Add(selection.Item.id, _count++);
                }
            }
        }

        private Dictionary<int, Dictionary<string, string>> GetNodes()
        {
            return _nodes;
        }
        private string _test = "";
        public Pagination()
        {
        }
        public Pagination(Dictionary<string, string> Config):this()
        {
            IsPagination = true;
            SetupConfig(Config);
        }
        /// <summary>
        /// Reads key Count-1, which is the last row only because rows are keyed 0..Count-1. It
        /// returns an empty string when there are no rows or the last row lacks the index field.
        /// </summary>
        private string GetLastVoid()
        {
            string void_ = "";
            if (IndexNode!=null &&(RawNodes.Count > 0) && RawNodes[RawNodes.Count-1].ContainsKey(IndexNode))
            {
                void_ = RawNodes[RawNodes.Count - 1][IndexNode];
            }
            return void_;
        }
        private void SetupConfig(Dictionary<string,string> Config)
        {
            // Only the exact lowercase text "false" turns these flags off; any other value, or a
            // missing key, keeps the default true.
            if (Config.ContainsKey("cache") && string.Compare(Config["cache"], "false") == 0)
            {
                _cache = false;
            }
            if (Config.ContainsKey("append") && string.Compare(Config["append"], "false") == 0)
            {
                _append = false;
            }
            IndexNode = Config.ContainsKey("node") ? Config["node"] : "oid";
            _back = Config.ContainsKey("previous") ? Config["previous"] : "-1";
            _forwared = Config.ContainsKey("next") ? Config["next"] : "1";
            PaginationKey = Config.ContainsKey("key") ? Config["key"] : "paginationVoid";
        }
        private void CleanAddNodes(Dictionary<int, Dictionary<string, string>> nodes)
        {         
            // The first batch becomes RawNodes itself, the same dictionary instance as Nodes.
            // Later calls replace only the visible Nodes and leave the raw rows as they were.
            if (RawNodes.Count < 1)
            {
                RawNodes = nodes;
            }
            LastItem = null;            
            Nodes = nodes;
        }
        public void SetNodes(Dictionary<int, Dictionary<string, string>> nodes, bool IsSearch = false)
        {
            CleanAddNodes(nodes);
        }
        public void FilterBy(string filter,string node)
        {
            
            // Matching is a case-insensitive substring test on the given field, and matches are
            // re-keyed from 0 in RawNodes order. For example, rows Alpha, beta and Gamma filtered
            // by "al" leave only {0: Alpha}. An empty filter restores the full set.
            if (filter.Length < 1)
            {
                Nodes = RawNodes;
                return;
            }
            Nodes = new Dictionary<int, Dictionary<string, string>>();
            foreach (int key in RawNodes.Keys)
            {                
                if (RawNodes[key].ContainsKey(node) && RawNodes[key]!=null)
                {
                    int index = RawNodes[key][node].ToLower().IndexOf(filter.ToLower());
                    if (index >= 0 && index <= RawNodes[key][node].Length)
                    {
                        Nodes.Add(Nodes.Count, RawNodes[key]);
                    }
                }
            }
        }
        public void Clear()
        {
            RawNodes = new Dictionary<int, Dictionary<string, string>>();
            Nodes = new Dictionary<int, Dictionary<string, string>>();
            LastItem = null;

        }
        internal bool AddNodes(Dictionary<int, Dictionary<string, string>> newNodes,string lastVoid)
        {
            bool result = false;
            if(newNodes==null || newNodes.Count ==0)
            {               
                return result;
            }
            // The index field is read from the row at key Count-1, so the incoming batch must also
            // be keyed 0..Count-1.
            if (!newNodes[newNodes.Count - 1].ContainsKey(IndexNode))
            {
                throw new InvalidOperationException("failed to find key:" + IndexNode + " in Dictionary<int, Dictionary<string, string>>, this is used for the indexing, please review SetupConfig documentation for more details (default is oid)");
            }
            // Equal ids mean this page was already received. With lastVoid "120" and a batch
            // ending in oid "120", nothing is added and false is returned.
            if(string.Compare(newNodes[newNodes.Count-1][IndexNode], lastVoid)!=0)
            {
                AddNodes(newNodes);
                result = true;
            }
            return result;
        }

        public bool AddPhotoNodes(Dictionary<int, Dictionary<string, string>> newNodes)
        {
            bool result = false;
            Dictionary<int, Dictionary<string, string>> rn = RawNodes;
            // Unlike AddNodes, these rows are appended without a duplicate check. The result is
            // true when at least one row was added, and Nodes is reset to the full set, dropping
            // any filter.
            foreach (Dictionary<string, string> row in newNodes.Values)
            {
                RawNodes.Add(RawNodes.Count, row);
                result = true;
            }
            Nodes = RawNodes;
            return result;
        }

        private void AddNodes(Dictionary<int, Dictionary<string, string>> newNodes)
        {          
            Dictionary<int, Dictionary<string, string>> rn = RawNodes;
            foreach(Dictionary<string,string> row in newNodes.Values)
            {
                // rn is RawNodes itself, so a row added earlier in this loop is seen by the check,
                // and a duplicate id within the same batch is skipped. Each incoming row scans all
                // existing rows.
                if(rn.Where(x=>x.Value[IndexNode] == row[IndexNode]).Count()==0)
                {
                    RawNodes.Add(RawNodes.Count, row);
                    _test = row[IndexNode];
                }
            }
            Nodes = RawNodes;
        }

        internal void ResetList()
        {            
            LastItem = null;
        }
    }
}
