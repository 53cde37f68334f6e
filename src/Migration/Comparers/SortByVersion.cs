/*
 * Orders patches by ascending ApplicationVersion. Equal versions compare as zero, so a sorted set
 * keeps only one of them.
 */
using System;
using System.Collections.Generic;

namespace LandeTec.Migration.Comparers
{
    public class SortByVersion : IComparer<Patch>
    {
        public int Compare(Patch left, Patch right)
        {
            return Math.Sign(left.ApplicationVersion - right.ApplicationVersion);
        }
    }
}
