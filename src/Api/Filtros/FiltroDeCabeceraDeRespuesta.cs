/*
 * Adds documented response headers to each Swagger operation from the ProduceCabeceraDeRespuesta
 * attributes on its endpoint. Apply matches each attribute to the operation's existing responses
 * by status code text. For each match it writes a header entry keyed by the attribute's Nombre,
 * with its Descripcion and a schema that DameSchemaOpenApi derives from the attribute's Tipo.
 * DameSchemaOpenApi maps common primitives and their nullable forms directly, turns enumerables
 * into arrays and any other type into an object of its public instance properties, recursing for
 * item and property types.
 */
using Microsoft.OpenApi;
using Dalrazo.Api.Atributos;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace Dalrazo.Api.Filtros;

public class FiltroDeCabeceraDeRespuesta : IOperationFilter
{
    public void Apply(OpenApiOperation p_operacion, OperationFilterContext p_contexto)
    {
        ProduceCabeceraDeRespuestaAttribute[] v_respuestasEspecificas = p_contexto.ApiDescription.CustomAttributes().OfType<ProduceCabeceraDeRespuestaAttribute>().ToArray();
        // Endpoints without this attribute leave the operation untouched.
        if (!v_respuestasEspecificas.Any())
        {
            return;
        }
        // Only status codes the operation already documents get headers, so an attribute for 201
        // on an operation that lists only "200" adds nothing.
        foreach (string v_codigo in p_operacion.Responses.Keys)
        {
            // The match compares Codigo's ToString text with the response key, so a code of 404
            // matches the key "404".
            IEnumerable<ProduceCabeceraDeRespuestaAttribute> v_respuestas =v_respuestasEspecificas.Where(resp=>resp.Codigo.ToString()==v_codigo);
            if (v_respuestas.Any())
            {
                var v_respuestaApi = p_operacion.Responses[v_codigo];
                // A response may have no header dictionary yet, so one is created before the first
                // header is written.
                if (v_respuestaApi.Headers == null)
                    (v_respuestaApi as OpenApiResponse).Headers = new Dictionary<string, IOpenApiHeader>();
                foreach (var v_respuesta in v_respuestas)
                {
                    // The indexer overwrites, so when two attributes share a Nombre for one code,
                    // only the later one's header remains.
                    v_respuestaApi.Headers[v_respuesta.Nombre] = new OpenApiHeader()
                    {
                        Schema = DameSchemaOpenApi(v_respuesta.Tipo),
                        Description = v_respuesta.Descripcion
                    };
                }
            }

        }
    }
    /// <summary>
    /// Builds the schema for a header type. Nullable forms add the Null flag, so int? gives
    /// Integer|Null with format int32, while byte and short get Integer with no format. Types not
    /// listed fall through to the enumerable or object cases.
    /// </summary>
    private IOpenApiSchema DameSchemaOpenApi(Type p_tipo)
    {
        if (p_tipo == typeof(string))
        {
            return new OpenApiSchema { Type = JsonSchemaType.String };
        }

        if (p_tipo == typeof(DateTime))
        {
            return new OpenApiSchema { Type = JsonSchemaType.String, Format = "date-time" };
        }
        if(p_tipo == typeof(DateTime?))
        {
            return new OpenApiSchema { Type = JsonSchemaType.String|JsonSchemaType.Null, Format = "date-time" };
        }
        
        if (p_tipo == typeof(bool))
        {
            return new OpenApiSchema { Type = JsonSchemaType.Boolean };
        }
        if(p_tipo == typeof(bool?))
        {
            return new OpenApiSchema { Type = JsonSchemaType.Boolean|JsonSchemaType.Null };
        }

        if(p_tipo == typeof(byte) || p_tipo == typeof(short))
        {
            return new OpenApiSchema { Type = JsonSchemaType.Integer };
        }
        if(p_tipo == typeof(byte?) || p_tipo == typeof(short?))
        {
            return new OpenApiSchema { Type = JsonSchemaType.Integer|JsonSchemaType.Null };
        }

        if (p_tipo == typeof(int))
        {
            return new OpenApiSchema { Type = JsonSchemaType.Integer, Format = "int32" };
        }
        if(p_tipo == typeof(int?))
        {
            return new OpenApiSchema { Type = JsonSchemaType.Integer|JsonSchemaType.Null, Format = "int32" };
        }

        if (p_tipo == typeof(long))
        {
            return new OpenApiSchema { Type = JsonSchemaType.Integer, Format = "int64" };
        }
        if(p_tipo == typeof(long?))
        {
            return new OpenApiSchema { Type = JsonSchemaType.Integer|JsonSchemaType.Null, Format = "int64" };
        }
        
        if (p_tipo == typeof(decimal))
        {
            return new OpenApiSchema { Type = JsonSchemaType.Number };
        }
        if(p_tipo == typeof(decimal?))
        {
            return new OpenApiSchema { Type = JsonSchemaType.Number|JsonSchemaType.Null };
        }

        if (p_tipo == typeof(double))
        {
            return new OpenApiSchema { Type = JsonSchemaType.Number, Format = "double" };
        }
        if(p_tipo == typeof(double?))
        {
            return new OpenApiSchema { Type = JsonSchemaType.Number|JsonSchemaType.Null, Format = "double" };
        }
        
        if (p_tipo == typeof(float))
        {
            return new OpenApiSchema { Type = JsonSchemaType.Number, Format = "float" };
        }
        if(p_tipo == typeof(float?))
        {
            return new OpenApiSchema { Type = JsonSchemaType.Number|JsonSchemaType.Null, Format = "float" };
        }

        // Any IEnumerable, string excepted because it is handled above, becomes an array whose
        // item schema is built from the element type of its first generic IEnumerable<> interface,
        // or from object when it has none.
        if (typeof(System.Collections.IEnumerable).IsAssignableFrom(p_tipo))
        {
            // For List<int> this yields int, giving an array of int32 integers; for
            // Dictionary<string, int> it yields KeyValuePair<string, int>, whose items become an
            // object with Key and Value properties.
            Type? v_tipoBase = p_tipo.GetInterfaces()
                .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                .Select(i => i.GetGenericArguments()[0])
                .FirstOrDefault();
            return new OpenApiSchema { Type = JsonSchemaType.Array, Items = DameSchemaOpenApi(v_tipoBase ?? typeof(object)) };
        }

        // Every other type becomes an object schema keyed by CLR property name, with each property
        // type mapped by calling this method again; object itself has no public instance
        // properties and yields an empty object schema.
        return new OpenApiSchema { Type = JsonSchemaType.Object, Properties = p_tipo.GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance).ToDictionary(p => p.Name, p => DameSchemaOpenApi(p.PropertyType)) };
    }
}
