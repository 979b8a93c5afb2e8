/*
 * Describes one file or folder entry found during a comparison: its name, checksum text, size,
 * last edit time, kind and side. The Difference is left unset until UpdateDifference records it.
 */
using System;

namespace RentaRel.FTPS.Utilities
{
    /// <summary>A file or folder in a mirror or difference tree, with what was found about it.</summary>
    public class FTPItem
    {
        public FTPItem()
            : this(string.Empty)
        {
        }

        public FTPItem(string name)
            : this(name, string.Empty, 0, new DateTime(), FTPItemType.Directory, FTPItemSource.Local)
        {
        }

        public FTPItem(string name, string crc, long size, DateTime lastEdited, FTPItemType itemType, FTPItemSource itemSource)
        {
            Name = name;
            CRC = crc;
            Size = size;
            LastEdited = lastEdited;
            ItemType = itemType;
            ItemSource = itemSource;
        }

        public string Name { get; set; }
        public string CRC { get; set; }
        public long Size { get; set; }
        public DateTime LastEdited { get; set; }
        public FTPItemType ItemType { get; set; }
        public FTPItemSource ItemSource { get; set; }
        public FTPDifference Difference { get; private set; }

        public bool IsFile()
        {
            return ItemType == FTPItemType.File;
        }

        public void UpdateDifference(FTPDifference difference)
        {
            Difference = difference;
        }
    }
}
