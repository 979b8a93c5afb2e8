// Stand-in for the host build tool's file sets: here a file set is "FOLDER" or "FOLDER|MASK",
// every file below FOLDER whose name fits MASK (default *).
using System.IO;
using System.Linq;

namespace RentaRel.CustomActionApi.Collections
{
    public class FileSet
    {
        private readonly string[] _files;

        public FileSet(string definition)
        {
            var parts = definition.Split('|');
            ExpandedBaseDirectory = parts[0].TrimEnd('/', '\\');
            var mask = parts.Length > 1 && parts[1].Length > 0 ? parts[1] : "*";
            _files = Directory.Exists(ExpandedBaseDirectory)
                ? Directory.GetFiles(ExpandedBaseDirectory, mask, SearchOption.AllDirectories).OrderBy(f => f).ToArray()
                : new string[0];
        }

        public string ExpandedBaseDirectory { get; }

        public int Count => _files.Length;

        public string this[int index] => _files[index];

        public long GetTotalSize()
        {
            return _files.Sum(f => new FileInfo(f).Length);
        }
    }
}
