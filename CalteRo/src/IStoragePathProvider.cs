/*
 * Supplies a single storage directory as a Tallerel.IO.DirectoryPath.
 */
namespace CalteRo
{
    public interface IStoragePathProvider
    {
        Tallerel.IO.DirectoryPath Path { get; }
    }
}
