using System.IO;

namespace Tallerel.IO
{
    /// <summary>
    /// A file, by its full path.
    /// </summary>
    public class FilePath
    {
        public FilePath(string path)
        {
            Path = System.IO.Path.GetFullPath(path);
        }

        public string Path { get; }

        /// <summary>Writes the text, creating the file's directory when it is missing.</summary>
        public void WriteAllText(string contents)
        {
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Path));
            File.WriteAllText(Path, contents);
        }

        public override string ToString()
        {
            return Path;
        }
    }
}
