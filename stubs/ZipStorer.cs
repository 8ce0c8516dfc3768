// Stand-in for the ZipStorer class that MainWindow uses to unzip a downloaded update. It hands
// the work on to the framework's System.IO.Compression.ZipArchive.
using System.Collections.Generic;

namespace System.IO.Compression
{
    public class ZipStorer
    {
        public class ZipFileEntry
        {
            public string FilenameInZip;
            internal ZipArchiveEntry archiveEntry;
        }

        private ZipArchive archive;

        public static ZipStorer Open(string filename, FileAccess access)
        {
            FileStream stream = new FileStream(filename, FileMode.Open, access);
            ZipArchiveMode mode = access == FileAccess.Read ? ZipArchiveMode.Read : ZipArchiveMode.Update;
            return new ZipStorer { archive = new ZipArchive(stream, mode) };
        }

        public List<ZipFileEntry> ReadCentralDir()
        {
            List<ZipFileEntry> entries = new List<ZipFileEntry>();
            foreach (ZipArchiveEntry entry in archive.Entries)
                entries.Add(new ZipFileEntry { FilenameInZip = entry.FullName, archiveEntry = entry });
            return entries;
        }

        /// <summary>
        /// Unlike ZipStorer, whose ExtractFile returns a bool and creates the target's folder, this
        /// stub returns nothing and needs that folder.
        /// </summary>
        public void ExtractFile(ZipFileEntry entry, string filename)
        {
            using (Stream input = entry.archiveEntry.Open())
            using (FileStream output = new FileStream(filename, FileMode.Create, FileAccess.Write))
            {
                input.CopyTo(output);
            }
        }

        public void Close()
        {
            archive.Dispose();
        }
    }
}
