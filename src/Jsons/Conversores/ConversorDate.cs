using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dalrazo.Jsons.Conversores;

/// <summary>
/// Conversor que escribe y lee un <see cref="DateTime"/> como fecha sin hora, con el formato "yyyy-MM-dd".
/// </summary>
public class ConversorDate : JsonConverter<DateTime>
{
    private const string formato = "yyyy-MM-dd";

    public override DateTime Read(ref Utf8JsonReader p_lector, Type p_tipo, JsonSerializerOptions p_opciones)
    {
        return DateTime.ParseExact(p_lector.GetString()!, formato, CultureInfo.InvariantCulture);
    }

    public override void Write(Utf8JsonWriter p_escritor, DateTime p_valor, JsonSerializerOptions p_opciones)
    {
        p_escritor.WriteStringValue(p_valor.ToString(formato, CultureInfo.InvariantCulture));
    }
}
