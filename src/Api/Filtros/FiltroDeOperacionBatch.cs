/*
 * Adds a documented POST operation for batch requests to the generated document at a configurable
 * route. Apply first makes sure a SolicitudesPorLotes tag exists, reusing one already in the
 * document, and then references it from the new operation. The request body is documented as
 * multipart/mixed and the 200 response as multipart/batch, each with a sample payload. The
 * operation's markdown description explains how parts, boundaries and the closing delimiter are
 * laid out.
 */
using Microsoft.OpenApi;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace Dalrazo.Api.Filtros;

public class FiltroDeOperacionBatch : IDocumentFilter
{
    /// <summary>
    /// Key under which the operation is registered in the document's Paths.
    /// </summary>
    private readonly string _ruta;

    /// <summary>
    /// Default route used when the filter is built without arguments.
    /// </summary>
    public FiltroDeOperacionBatch() : this("/batch") { }

    /// <summary>
    /// The value is used unchanged as the path key, so it needs its leading slash like the default
    /// "/batch".
    /// </summary>
    public FiltroDeOperacionBatch(string p_ruta)
    {
        _ruta = p_ruta;
    }

    /// <summary>
    /// Works on the single document passed in: it finds or adds the tag there and then inserts the
    /// path, so a second run on the same document fails at the insertion.
    /// </summary>
    public void Apply(OpenApiDocument p_documento, DocumentFilterContext p_contexto)
    {
        // Candidate tag carrying the x-apigen-titulo extension with a display title; it only
        // enters the document when no tag with this name exists.
        var v_tag = new OpenApiTag
        {
            Name = "SolicitudesPorLotes",
            Description = "Realiza multiples solicitudes como una única.",
            Extensions = new Dictionary<string, Microsoft.OpenApi.IOpenApiExtension>()
            {
                {"x-apigen-titulo", new Microsoft.OpenApi.JsonNodeExtension("Solicitudes por lotes")}
            }
        };

        // SingleOrDefault throws if the document holds more than one tag with this name; when Tags
        // is null, nothing is looked up or added.
        OpenApiTag? v_tagExistente = p_documento.Tags?.SingleOrDefault(p_tag => p_tag.Name == v_tag.Name);
        if (v_tagExistente == null)
        {
            p_documento.Tags?.Add(v_tag);
        }
        else
        {
            // An existing tag keeps its own description and extensions, and the candidate built
            // above is discarded.
            v_tag = v_tagExistente;
        }
        // The reference resolves its target by name in this document, so it points at the tag
        // found or added above.
        var v_tagReference = new OpenApiTagReference(v_tag.Name, p_documento);
        // Only POST is documented. The request example sits on the schema, while the response
        // example sits on the media type.
        var v_estructuraOperacion = new OpenApiPathItem()
        {
            Summary = "Solicitudes por lotes",
            Description = "Realiza multiples solicitudes como una única.",
            Operations = new Dictionary<System.Net.Http.HttpMethod, OpenApiOperation>()
            {
                [System.Net.Http.HttpMethod.Post] = new OpenApiOperation
                {
                    OperationId = "batch",
                    Summary = "Solicitudes por lotes",
                    Description = "Permite realizar multiples peticiones como una única con el objeto de reducir el número de conexiones HTTP.\n\n### Formato de una solicitud por lotes\n\nUna solicitud por lotes es aquella que contiene varias solicitudes utilizando el tipo de contenido `multipart/mixed` con un parámetro `boundary`.\n\n```\nContent-Type: multipart/mixed; boundary=<limite de encapsulación>\n```\n\nSu cuerpo se divide en tantas partes como solicitudes combine, cada una de ellas delimitada por el límite de encapsulación. El límite de encapsulación se especifica en cada parte como una línea compuesta de únicamente dos guiones ('-') seguido del valor indicado en el parámetro `boundary`. \n\n```\n--<limite de encapsulacion>\n```\n\nLuego, cada parte empieza con su propia cabecera `Content-Type` `application/http` con el parámetro `msgtype` con el valor `request`\n\n```\nContent-type: application/http; msgtype=request\n```\n\nA su vez cada parte es una solicitud HTTP completa con su propio verbo, URL, cabeceras y cuerpo. \n\n```\nGET /tipos-pedido-venta/EJM?pagina=1&elementos=4 HTTP/1.1\nHost: localhost:5101\n```\n\n### Respuesta de una solicitud por lotes\n\nLa respuesta de una solicitud por lotes es una unica respuesta HTTP con un tipo de contenido `multipart/batch` con su correspondiente parámetro `boundary`. \n\nCada parte es una respuesta a una de las solicitudes en la solicitud por lotes, en el mismo orden que las solicitudes y al igual que en el cuerpo de la solicitud, viene delimitado por una línea con dos guiones ('-') seguidos del límite de encapsulación definido en el parámetro `boundary` de la cabecera `Content-Type` de la respuesta.\n\nDel mismo modo en el que cada una de las partes de la solicitud eran solicitudes completas, cada parte de la respuesta contiene una respuesta HTTP completa, incluyendo un código de estado, unas cabeceras y un cuerpo. Y al igual que las partes de la petición, cada parte de la respuesta se inicia con una cabecera `Content-Type` con valor `application/http` y un parámetro `msgtype` con valor `request`.\n\n### Finalización\n\nPor ultimo, el cuerpo de toda petición por lotes debe terminar con una línea con dos guiones ('-'), el límite de encapsulación y otros dos guiones ('-')",
                    Tags = new HashSet<OpenApiTagReference>()
                    {
                        v_tagReference
                    },
                    RequestBody = new OpenApiRequestBody
                    {
                        Content = new Dictionary<string, OpenApiMediaType>
                        {
                            ["multipart/mixed"] = new OpenApiMediaType
                            {
                                Schema = new OpenApiSchema
                                {
                                    Example = "--batch_e3b6819b-13c3-43bb-85b2-24b14122fed1\nContent-Type: application/http; msgtype=request\n\nPATCH /usuarios/dChiAaLVbCBElVUh HTTP/1.1\nHost: localhost:5101\nContent-Type: application/json; charset=utf-8\nContent-Length: 185\n\n[{\"op\":\"test\",\"path\":\"/tip_user\",\"value\":\"A\"},{\"op\":\"replace\",\"path\":\"/tip_user\",\"value\":\"C\"},{\"op\":\"test\",\"path\":\"/xxx_cod\",\"value\":\"1\"},{\"op\":\"replace\",\"path\":\"/xxx_cod\",\"value\":\"1\"}]\n\n--batch_e3b6819b-13c3-43bb-85b2-24b14122fed1\nContent-Type: application/http; msgtype=request\n\nGET /tipos-pedido-venta/EJM?pagina=1&elementos=4 HTTP/1.1\nHost: localhost:5101\n\n--batch_e3b6819b-13c3-43bb-85b2-24b14122fed1\nContent-Type: application/http; msgtype=request\n\nGET /xxx HTTP/1.1\nHost: localhost:5101\n\n--batch_e3b6819b-13c3-43bb-85b2-24b14122fed1--"
                                }
                            }
                        }
                    },
                    Responses = new OpenApiResponses() {
                        ["200"] = new OpenApiResponse
                        {
                            Description = "Respuestas de cada solicitud",
                            Content = new Dictionary<string, OpenApiMediaType>
                            {
                                ["multipart/batch"] = new OpenApiMediaType
                                {
                                    Example = "--059101e3-4c06-48d8-94db-a5bb1f38eae5\nContent-Type: application/http; msgtype=response\n\nHTTP/1.1 200 OK\nContent-Language: es-ES\nContent-Type: application/json; charset=utf-8\napi-supported-versions: 1.0\n\n{\"id\":\"dChiAaLVbCBElVUh\",\"email\":\"usuario@ejemplo.example\",\"tip_user\":\"C\",\"xxx_cod\":1,\"nombre\":\"Cliente Nacional MODELO (SZV)\",\"empgrupo_cod\":\"EJM\",\"empgrupo_nom\":\"EJEMPLO SOFT, S.A.\",\"emp_cod\":\"DEMO\",\"emp_nom\":\"EJEMPLO SOFT ( EJM - DEMO )\",\"idiomas_cod\":\"ING\",\"idiomas_des\":\"INGLES\",\"idioma\":\"en-GB\"}\n--059101e3-4c06-48d8-94db-a5bb1f38eae5\nContent-Type: application/http; msgtype=response\n\nHTTP/1.1 200 OK\nContent-Language: es-ES\nContent-Type: application/json; charset=utf-8\napi-supported-versions: 1.0\n\n[{\"cod\":\"*REV\",\"descrip\":\"Pedido de Revisiones\"},{\"cod\":\"AGT\",\"descrip\":\"pedidos\"},{\"cod\":\"ALFPED\",\"descrip\":\"Tipo de pedido ALFA\"},{\"cod\":\"GEN03\",\"descrip\":\"generación auto. 03\"}]\n--059101e3-4c06-48d8-94db-a5bb1f38eae5\nContent-Type: application/http; msgtype=response\n\nHTTP/1.1 404 Not Found\nContent-Language: es-ES\n\n\n--059101e3-4c06-48d8-94db-a5bb1f38eae5--\n"
                                }
                            }
                        }
                    }
                }
            }
        };

        // Add throws ArgumentException when the document already has a path at _ruta, for instance
        // when a controller route maps that same path.
        p_documento.Paths.Add(_ruta, v_estructuraOperacion);
    }
}
