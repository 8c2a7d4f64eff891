/*
 * Wraps a directory path, made absolute once at construction, with helpers to create, delete, copy
 * and build child paths.
 */
using System.IO;

namespace Tallerel.IO
{
    /// <summary>
    /// A directory, by its full path.
    /// </summary>
    public class DirectoryPath
    {
        public DirectoryPath(string path)
        {
            // Relative paths are resolved against the current directory at construction.
            Path = System.IO.Path.GetFullPath(path);
        }

        public string Path { get; }

        /// <summary>
        /// Trailing separators are trimmed first, so "a/b/" gives "b" rather than an empty name.
        /// </summary>
        public string Name => System.IO.Path.GetFileName(Path.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar));

        public bool Exists => Directory.Exists(Path);

        public void Create()
        {
            Directory.CreateDirectory(Path);
        }

        /// <summary>Deletes the directory with everything in it.</summary>
        public void Delete()
        {
            Directory.Delete(Path, true);
        }

        /// <summary>Copies the directory's files and subdirectories into <paramref name="target"/>, creating it as needed.</summary>
        public void CopyTo(DirectoryPath target)
        {
            // Creating the target is a no-op when it already exists; existing files in it are
            // overwritten.
            target.Create();
            foreach (var file in Directory.GetFiles(Path))
            {
                File.Copy(file, System.IO.Path.Combine(target.Path, System.IO.Path.GetFileName(file)), true);
            }
            foreach (var directory in Directory.GetDirectories(Path))
            {
                // Recurses into each subdirectory, recreating it under the target.
                new DirectoryPath(directory).CopyTo(target.Combine(System.IO.Path.GetFileName(directory)));
            }
        }

        public DirectoryPath Combine(string relativePath)
        {
            return new DirectoryPath(System.IO.Path.Combine(Path, relativePath));
        }

        public FilePath GetFile(string fileName)
        {
            return new FilePath(System.IO.Path.Combine(Path, fileName));
        }

        public static explicit operator string(DirectoryPath path)
        {
            // A null path converts to null.
            return path?.Path;
        }

        public override string ToString()
        {
            return Path;
        }
    }
}
