/*
 * Lets any object be written as compact JSON with the shared serializer settings.
 */
namespace Tallerel.Serialization
{
    public static class SerializationExtensions
    {
        public static string ToJson(this object value)
        {
            return Serializer.JsonSerialize(value);
        }
    }
}
