/*
 * Builds one API with five extra Swashbuckle filters, fetches its OpenAPI document as JSON and
 * checks what each filter adds or removes. The parsed document is held in a static
 * Lazy<Task<JsonNode>>, so every test awaits the same task and the host starts only once. The host
 * is disposed as soon as the text is read, since only the parsed JSON is kept. Operacion walks
 * through paths, the route template and the lower-case method, so a route or method absent from
 * the document ends the test with a null reference.
 */
using System.Text.Json.Nodes;
using Dalrazo.Api.Filtros;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;

namespace Dalrazo.Tests;

/// <summary>
/// The filters registered on an API set up the builder way, read from its document as JSON.
/// </summary>
public class FiltrosTests
{
    private static readonly Lazy<Task<JsonNode>> documento = new(async () =>
    {
        // NombreYaml ends in .json, so the document is fetched from the JSON route below and
        // JsonNode can parse it.
        await using var v_app = await Anfitrion.ApiAsync(o => o.NombreYaml = "api.json", b => b.Services.ConfigureSwaggerGen(o =>
        {
            o.OperationFilter<FiltroDeOperacionEliminaTipoDeContenidoTexto>();
            o.OperationFilter<FiltroDeCabeceraDeRespuesta>();
            o.OperationFilter<FiltroDeOperacionEnlaceDocumentacion>();
            o.DocumentFilter<FiltroDeDocumentoIncluyeExtensiones>();
            o.SchemaFilter<FiltroDeFormatoDate>();
        }));
        return JsonNode.Parse(await v_app.GetTestClient().GetStringAsync("/openapi/v1/api.json"))!;
    });

    private static async Task<JsonNode> Operacion(string p_ruta, string p_metodo) => (await documento.Value)["paths"]![p_ruta]![p_metodo]!;

    [Fact]
    public async Task EliminaTipoDeContenidoTexto_PasaPorRespuestasSinContenido_YQuitaTextPlain()
    {
        var v_borra = await Operacion("/pedidos/{id}", "delete");
        // The delete's 200 response has no content at all, and the text filter must pass over it
        // and leave it that way.
        Assert.Null(v_borra["responses"]!["200"]!["content"]);

        var v_contenido = (await Operacion("/pedidos/texto", "get"))["responses"]!["200"]!["content"]!.AsObject();
        Assert.Contains("application/json", v_contenido.Select(c => c.Key));
        Assert.DoesNotContain("text/plain", v_contenido.Select(c => c.Key));
    }

    [Fact]
    public async Task CabeceraDeRespuesta_DocumentaTiposSimplesYClases_SoloEnSuCodigo()
    {
        var v_respuestas = (await Operacion("/pedidos/{id}", "get"))["responses"]!;
        var v_cabeceras = v_respuestas["200"]!["headers"]!;

        // A simple header type gets a plain int32 schema, and a class header gets an object schema
        // listing its properties. The 404 response gets no headers.
        Assert.Equal("""{"type":"integer","format":"int32"}""", v_cabeceras["x-total"]!["schema"]!.ToJsonString());
        var v_info = v_cabeceras["x-info"]!["schema"]!;
        Assert.Equal("object", (string?)v_info["type"]);
        Assert.Equal("""{"A":{"type":"integer","format":"int32"},"B":{"type":"string"}}""", v_info["properties"]!.ToJsonString());
        Assert.Null(v_respuestas["404"]!["headers"]);
    }

    [Fact]
    public async Task IDbConnection_SeDocumentaConLaCabeceraSsidYUn401()
    {
        var v_operacion = await Operacion("/pedidos/conexion", "get");

        // An action taking an IDbConnection gets an ssid header parameter and a 401 response.
        Assert.Contains(v_operacion["parameters"]!.AsArray(), p => (string?)p!["name"] == "ssid" && (string?)p["in"] == "header");
        Assert.NotNull(v_operacion["responses"]!["401"]);
    }

    [Fact]
    public async Task IncluyeExtensiones_EnlaceDocumentacion_YFormatoDate()
    {
        var v_documento = await documento.Value;

        var v_tag = v_documento["tags"]!.AsArray().Single(t => (string?)t!["name"] == "Pedidos")!;
        Assert.Equal("Pedidos", (string?)v_tag["x-titulo"]);
        Assert.Equal("Lee un pedido.", (string?)v_documento["paths"]!["/pedidos/{id}"]!["description"]);

        var v_enlace = (await Operacion("/pedidos/{id}", "get"))["externalDocs"]!;
        Assert.Equal("Guía", (string?)v_enlace["description"]);
        Assert.Equal("https://docs.invalid/pedidos", (string?)v_enlace["url"]);

        // Only the property marked as a date changes format, while creado keeps date-time.
        var v_propiedades = v_documento["components"]!["schemas"]!["Pedido"]!["properties"]!;
        Assert.Equal("date", (string?)v_propiedades["fecha"]!["format"]);
        Assert.Equal("date-time", (string?)v_propiedades["creado"]!["format"]);
    }

    [Fact]
    public async Task VerificaAutorizacion_SoloEnAccionesQueLaPiden()
    {
        // Each tuple holds a route, a method and whether authorization is expected. The 401, the
        // 403 and the Bearer requirement must be all present or all absent.
        foreach (var (v_ruta, v_metodo, v_pide) in new[] { ("/pedidos/{id}", "delete", true), ("/privado", "get", true), ("/pedidos/{id}", "get", false), ("/privado/publico", "get", false) })
        {
            var v_operacion = await Operacion(v_ruta, v_metodo);
            Assert.Equal(v_pide, v_operacion["responses"]!["401"] != null);
            Assert.Equal(v_pide, v_operacion["responses"]!["403"] != null);
            Assert.Equal(v_pide ? """[{"Bearer":[]}]""" : null, v_operacion["security"]?.ToJsonString());
        }
    }
}
