using System.IO;

namespace TELRAVIK.VLM.DatabaseCommon
{
    /// <summary>
    /// The file system checks callers need, behind an interface so they can be swapped.
    /// </summary>
    public interface IFileSystemAdapter
    {
        bool FileExists(string path);

        bool DirectoryExists(string path);
    }

    public class FileSystemAdapter : IFileSystemAdapter
    {
        public bool FileExists(string path)
        {
            return File.Exists(path);
        }

        public bool DirectoryExists(string path)
        {
            return Directory.Exists(path);
        }
    }
}
