using System.Collections.Generic;
using System.IO;

namespace JalviRia
{
    /// <summary>Newest last write time first, so the worker's Reverse sends the oldest file first.</summary>
    class DateCompareFileInfo : IComparer<FileInfo>
    {
        public int Compare(FileInfo x, FileInfo y)
        {
            return y.LastWriteTimeUtc.CompareTo(x.LastWriteTimeUtc);
        }
    }
}
