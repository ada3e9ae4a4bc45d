/*
 * Deserializes a whole stream into T using System.Text.Json default options.
 */
using System.Text.Json;

namespace lantato.helpers;
public static class Json
{
    public static T createfromjsonstream<T>(Stream stream)
    {
        return JsonSerializer.Deserialize<T>(stream);
    }
}
