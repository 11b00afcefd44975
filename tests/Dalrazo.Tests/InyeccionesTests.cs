/*
 * Exercises the injection-style setup. A ProveedorDeOpcionesDeInyeccion for services and a
 * ProveedorDeOpcionesDeConfiguracion for the pipeline are filled in and handed to
 * Anfitrion.InyeccionAsync to get a host. Inyeccion and Configuracion give baseline providers with
 * versioning and documentation. Providers outlive the hosts built from them. A test can change a
 * provider after disposing one host and build another from it, so a filter or the batch middleware
 * is seen both included and removed.
 */
using System.Net;
using Dalrazo.Api.Configuraciones;
using Dalrazo.Api.Filtros;
using Dalrazo.Inyecciones.Configuraciones;
using Microsoft.AspNetCore.TestHost;

namespace Dalrazo.Tests;

public class InyeccionesTests
{
    /// <summary>
    /// p_habilitada decides whether the documentation and its UI, under docs, are served at all.
    /// </summary>
    private static ProveedorDeOpcionesDeInyeccion Inyeccion(bool p_habilitada = true)
    {
        var v_proveedor = new ProveedorDeOpcionesDeInyeccion();
        v_proveedor.Versionado().Usa();
        var v_opciones = new OpcionesDeDocumentacion { Habilitada = p_habilitada, Titulo = "Mi Api", Ruta = "sin-xmls", RutaUI = "docs" };
        v_proveedor.Documentacion().Usa(ref v_opciones);
        return v_proveedor;
    }

    private static ProveedorDeOpcionesDeConfiguracion Configuracion()
    {
        var v_proveedor = new ProveedorDeOpcionesDeConfiguracion();
        v_proveedor.Documentacion().Usa();
        return v_proveedor;
    }

    [Fact]
    public async Task LaDocumentacionHabilitadaSeSirveEnRutaUI_YDeshabilitadaNo()
    {
        await using var v_app = await Anfitrion.InyeccionAsync(Inyeccion(), Configuracion());
        var v_cliente = v_app.GetTestClient();

        // The document is expected under the UI route, then the doc segment, the version and the
        // file name miapi.yaml.
        var v_yaml = await v_cliente.GetStringAsync("/docs/doc/v1/miapi.yaml");
        Assert.Contains("title: Mi Api", v_yaml);
        Assert.Contains("'/pedidos/{id}':", v_yaml);
        Assert.Contains("$ref: '#/components/schemas/PedidoEsquema'", v_yaml);
        Assert.Contains("$ref: '#/components/schemas/LineaContrato'", v_yaml);
        Assert.Contains("$ref: '#/components/schemas/NuevoPedido'", v_yaml);
        Assert.Contains("<title>Mi Api</title>", await v_cliente.GetStringAsync("/docs/index.html"));
        // Two closed types of one generic, and two same-named types from different namespaces.
        var v_yamlV2 = await v_cliente.GetStringAsync("/docs/doc/v2/miapi.yaml");
        // Closed generic types get an Of-joined id. The second Info type gets its full namespace
        // as its id, so it does not clash with the first.
        Assert.Contains("$ref: '#/components/schemas/PaginaOfPedidoEsquema'", v_yamlV2);
        Assert.Contains("$ref: '#/components/schemas/PaginaOfLineaContrato'", v_yamlV2);
        Assert.Contains("$ref: '#/components/schemas/Info'", v_yamlV2);
        Assert.Contains("$ref: '#/components/schemas/Dalrazo.Tests.Otro.Info'", v_yamlV2);

        await using var v_deshabilitada = await Anfitrion.InyeccionAsync(Inyeccion(false), Configuracion());
        // With documentation disabled, both the document and the UI page give 404.
        Assert.Equal(HttpStatusCode.NotFound, (await v_deshabilitada.GetTestClient().GetAsync("/docs/doc/v1/miapi.yaml")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await v_deshabilitada.GetTestClient().GetAsync("/docs/index.html")).StatusCode);
    }

    [Fact]
    public async Task UnFiltroIncluidoActua_QuitadoNo_YAntesDeUsaLanza()
    {
        var v_inyeccion = Inyeccion();
        // The filter is added before the host is built, so the first document has externalDocs.
        // Removing it and building again drops them.
        v_inyeccion.Documentacion().IncluyeFiltroDeOperacion<FiltroDeOperacionEnlaceDocumentacion>();
        await using (var v_app = await Anfitrion.InyeccionAsync(v_inyeccion, Configuracion()))
        {
            Assert.Contains("externalDocs:", await v_app.GetTestClient().GetStringAsync("/docs/doc/v1/miapi.yaml"));
        }

        v_inyeccion.Documentacion().QuitaFiltroDeOperacion<FiltroDeOperacionEnlaceDocumentacion>();
        await using (var v_app = await Anfitrion.InyeccionAsync(v_inyeccion, Configuracion()))
        {
            Assert.DoesNotContain("externalDocs:", await v_app.GetTestClient().GetStringAsync("/docs/doc/v1/miapi.yaml"));
        }

        // On a fresh provider whose documentation never had Usa called, including a filter throws.
        Assert.Throws<InvalidOperationException>(() => new ProveedorDeOpcionesDeInyeccion().Documentacion().IncluyeFiltroDeDocumento<FiltroDeOperacionBatch>());
    }

    [Fact]
    public async Task LosLotesIncluidosSeAtienden_YQuitadosNo()
    {
        var v_configuracion = Configuracion();
        v_configuracion.Middlewares().IncluyeLotes(0);
        // This single part has no application/http type and is still answered.
        var v_lote = new MultipartContent("mixed", "lote") { new StringContent("GET /pedidos/1 HTTP/1.1\r\n\r\n") };
        await using (var v_app = await Anfitrion.InyeccionAsync(Inyeccion(), v_configuracion))
        {
            var v_respuesta = await v_app.GetTestClient().PostAsync("/batch", v_lote);
            Assert.Equal("multipart/batch", v_respuesta.Content.Headers.ContentType!.MediaType);
            Assert.Contains("HTTP/1.1 200 OK", await v_respuesta.Content.ReadAsStringAsync());
        }

        // Removing batches from the same provider makes the route give 404 on the next host.
        v_configuracion.Middlewares().QuitaLotes();
        await using (var v_app = await Anfitrion.InyeccionAsync(Inyeccion(), v_configuracion))
        {
            Assert.Equal(HttpStatusCode.NotFound, (await v_app.GetTestClient().PostAsync("/batch", v_lote)).StatusCode);
        }
    }
}
