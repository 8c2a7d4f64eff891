/*
 * Chooses between compact single-line JSON and indented multi-line JSON output.
 */
namespace Tallerel.Serialization
{
    public enum JsonSerializationFormatting
    {
        None,
        Indented
    }
}
