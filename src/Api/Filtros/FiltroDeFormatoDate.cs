using System.Reflection;
using System.Text.Json.Serialization;
using Microsoft.OpenApi;
using Dalrazo.Jsons.Conversores;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace Dalrazo.Api.Filtros;

/// <summary>
/// Permite cambiar el formato de los campos DateTime de swagger al formato date, en lugar de el por defecto date-time
/// </summary>
public class FiltroDeFormatoDate:ISchemaFilter
{
    /// <summary>
    /// Changes the schema only when every check below passes: a string with format date-time, a
    /// DateTime or DateTime? property, and the ConversorDate converter.
    /// </summary>
    public void Apply(IOpenApiSchema schema, SchemaFilterContext context)
    {
        // Se aplica solo si el esquema es de tipo string y tiene formato date-time
        if (schema.Type == null || !schema.Type.Value.HasFlag(JsonSchemaType.String) || schema.Format != "date-time")
            return;

        // Verificamos que la propiedad es DateTime o DateTime? con el atributo ConversorDate
        if (context.MemberInfo is not PropertyInfo property)
            return;
        if (property.PropertyType != typeof(DateTime) && property.PropertyType != typeof(DateTime?))
            return;

        JsonConverterAttribute? attr = context.MemberInfo.GetCustomAttribute<JsonConverterAttribute>();
        if (attr == null)
            return;

        // Only this exact converter type counts; other converters keep the date-time format.
        if (attr.ConverterType != typeof(ConversorDate))
            return;

        ((OpenApiSchema)schema).Format = "date";
    }
}
