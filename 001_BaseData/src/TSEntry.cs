using System;

namespace BaseData
{
    /// <summary>
    /// Base of the option entries of a file.
    /// </summary>
    [Serializable]
    public class TSEntry
    {
        public TSEntry()
        {}

        protected TSEntry(TSEntry entry)
        {
            if (entry == null) { throw new ArgumentNullException(nameof(entry)); }
        }
    }
}
