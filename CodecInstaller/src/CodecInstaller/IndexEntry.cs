/*
 * Pairs an id with a keyframe flag; CompareTo orders an entry against a bare integer by its id
 * alone, ignoring the flag.
 */
using System;

namespace CodecInstaller
{
    struct IndexEntry : IComparable<int>
    {
        public int id;
        public bool isKey;

        public IndexEntry(int id, bool isKey)
        {
            this.id = id;
            this.isKey = isKey;
        }

        #region IComparable<int> Members

        public int CompareTo(int other)
        {
            return id.CompareTo(other);
        }

        #endregion
    }
}
