/*
 * Holds a flat list of file and directory entries from the device, each parsed from a fixed binary
 * record by FileSystemObject.Get and added through Set. Each entry keeps the folder path it was
 * listed under, so GetDirectory and GetFile can filter on the attribute and, optionally, on a
 * substring of that path. Test fills the same list with generated entries instead of device data.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Linq;

namespace SMS500Communication.DTO
{
    public class FileSystemInformation
    {
        /// <summary>
        /// Entries stay in the order Set or Test added them, and duplicates are not removed.
        /// </summary>
        public List<FileSystemObject> fileSystemObjects;

        public FileSystemInformation()
        {
            fileSystemObjects = new List<FileSystemObject>();
        }
        private DateTime? GetDateTime(UInt32 timestamp)
        {
            return null;
        }
        public void Test()
        {
            // Builds 20 entries. For i = 65, the outer pass adds directory "65", and the inner
            // pass adds files 130.xyz, 131.xyz and 132.xyz (j = 65..67) and directories 68 and 69.
            // Each later i adds one entry fewer.
            for (uint i = 65; i < 70; i++)
            {
                fileSystemObjects.Add(new FileSystemObject { Attribute = FileAttributes.Directory, Name = Convert.ToString(i), Size = i, Path = "C:\\temp\\" + i, CreateDateTime = DateTime.Now, ModifyDateTime = DateTime.Now });

                for (uint j = i; j < 70; j++)
                {
                    if (j > 67) fileSystemObjects.Add(new FileSystemObject { Attribute = FileAttributes.Directory, Name = Convert.ToString(j), Size = i + j, Path = "C:\\temp\\" + i + "\\" + j, CreateDateTime = DateTime.Now, ModifyDateTime = DateTime.Now });
                    else fileSystemObjects.Add(new FileSystemObject { Attribute = FileAttributes.Normal, Name = Convert.ToString(i + j) + ".xyz", Size = i + j, Path = "C:\\temp\\" + i + "\\" + j + ".xyz", CreateDateTime = DateTime.Now, ModifyDateTime = DateTime.Now });
                }
            }
        }
        internal void Set(byte[] data, string Path)
        {
            fileSystemObjects.Add(FileSystemObject.Get(data, Path));
        }
        public List<FileSystemObject> GetDirectory(string folderPath = null)
        {
            // Leaves out the "." and ".." entries that a directory listing can contain.
            var folders = fileSystemObjects.Where(p => p.Attribute == FileAttributes.Directory && p.Name != ".." && p.Name != ".").ToList<FileSystemObject>();
            if (folderPath != null) folders = fileSystemObjects.Where(p => p.Path.Contains(folderPath)).ToList<FileSystemObject>();
            return folders;
        }
        public List<FileSystemObject> GetFile(string folderPath = null)
        {
            // Only entries whose attribute equals exactly Archive count as files, so a combined
            // value such as Archive|ReadOnly does not match.
            var files = fileSystemObjects.Where(p => p.Attribute == FileAttributes.Archive).ToList<FileSystemObject>();
            // Contains matches anywhere in Path, so a folder name also matches deeper paths that
            // include it.
            if (folderPath != null) files = files.Where(p => p.Path.Contains(folderPath)).ToList<FileSystemObject>();
            return files;
        }
        public class FileSystemObject
        {
            private static ushort size = 32;

            public string Path { get; set; } 
            public string Name { get; set; }
            /// <summary>
            /// No separator is inserted, so Path must end with a backslash, as the "Root\\" default
            /// does.
            /// </summary>
            public string FullPath { get { return Path + Name; } }
            public UInt32 Size { get; set; }
            public FileAttributes Attribute { get; set; }
            public DateTime CreateDateTime { get; set; }
            public DateTime ModifyDateTime { get; set; }
            public List<byte> FileData { get; set; }
            internal static FileSystemObject Get(byte[] data, string Path)
            {
                // A path made of a single null character stands for the root listing.
                if (Path == "\0") Path = "Root\\";
                var offset = 0;
                var fsObject = new FileSystemObject();
                // The attribute is the first four bytes of the record, read in machine byte order.
                // The next twelve bytes are skipped, so the size starts at offset 16.
                fsObject.Attribute = (FileAttributes)BitConverter.ToUInt32(data, offset);
                offset += 16;
                fsObject.Size = BitConverter.ToUInt32(data, offset);
                offset += 4;
                // The name is a fixed 12-byte ASCII field at offset 20, and its null padding is
                // stripped. For example, "LOG.TXT" followed by five nulls becomes "LOG.TXT".
                fsObject.Name = ASCIIEncoding.ASCII.GetString(data, offset, 12);
                fsObject.Name = fsObject.Name.Replace("\0", "");
                fsObject.Path = Path;
                return fsObject;
            }
        }
    }
}
