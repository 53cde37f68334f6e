/*
 * Keeps photo entries in a dictionary keyed by a PhotoId that the list assigns. Adding uses the
 * current count as the id. Removing rebuilds the dictionary and renumbers the remaining entries
 * from zero, which keeps the ids contiguous.
 */
using System;
using System.Collections.Generic;


using Plugin.Media.Abstractions;

namespace LandeTec.Utilities
{
    public class PhotoList
    {
        public PhotoList()
        {
        }

        public Dictionary<int, PhotoEntry> Photos { get; protected set; } = new System.Collections.Generic.Dictionary<int, PhotoEntry>();

        public PhotoEntry AddPhoto { 
            set {

                var v = value;
                // The next id is the count. This works while keys are 0..Count-1. For example,
                // with ids 0, 1 and 2, the new entry gets id 3.
                v.PhotoId = Photos.Count;

                Photos.Add(v.PhotoId, value);
            }
        }

        public bool RemovePhoto (int id) {

            bool Found = false;

            Dictionary<int,PhotoEntry> NewList = new System.Collections.Generic.Dictionary<int, PhotoEntry>();

            foreach (int i in this.Photos.Keys)
            {

                if (i != id)
                {
                    PhotoEntry p = this.Photos[i];

                    // The kept entries are renumbered in place. For example, removing 1 from
                    // {0,1,2} leaves two entries, and the old entry 2 now has id 1.
                    p.PhotoId = NewList.Count;

                    NewList.Add(p.PhotoId, p);
                } else {

                    Found = true;

                }

            }

            // The dictionary is swapped out rather than edited during enumeration. Anyone holding
            // the old dictionary won't see the removal.
            this.Photos = NewList;


            return Found;
        }



    }

    public class PhotoEntry
    {

        public PhotoEntry()
        {

            // The date is stamped at creation. Its protected setter means only subclasses can
            // change it.
            this.Date = System.DateTime.Now;
        }


        public int PhotoId { get; set; }

        public MediaFile PhotoFile { get; set; }

        public string String64 { get; set; }

        public string Name { get; set; }

        public DateTime Date {
            get; protected set;
        }






    }

}
