/*
 * Stores a HotkeyBinding in JSON as a single string: Write emits its settings string and Read
 * parses it back, mapping null or any non-string value to HotkeyBinding.None.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace MpcHcVideoEditor.Models;

public class HotkeyBindingJsonConverter : JsonConverter<HotkeyBinding>
{
    public override HotkeyBinding Read(
        ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType == JsonTokenType.String)
        {
            return HotkeyBinding.Parse(reader.GetString());
        }

        // Treat null or unexpected token as unbound.
        if (reader.TokenType == JsonTokenType.Null)
            return HotkeyBinding.None;

        // Skip consumes a whole object or array, leaving the reader on the value's last token as
        // the serializer expects.
        reader.Skip();
        return HotkeyBinding.None;
    }

    public override void Write(
        Utf8JsonWriter writer, HotkeyBinding value, JsonSerializerOptions options)
    {
        writer.WriteStringValue(value.ToSettingsString());
    }
}
