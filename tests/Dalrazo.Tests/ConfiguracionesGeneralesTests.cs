/*
 * Checks general host setup end to end. Each test builds a host through Anfitrion, starts it,
 * sends requests through the in-memory test client and then checks the status, headers, body or
 * logged lines. Service options are set before Build, and middleware options are set after it but
 * before StartAsync. Two pieces of static state are shared across hosts. Registro.Lineas collects
 * log lines and must be emptied before the requests being counted. The queue in
 * ServicioProcesosDeArranqueEncolados must be filled before any host starts.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Dalrazo.Configuraciones;
using Dalrazo.Mvc.Servicios;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;

namespace Dalrazo.Tests;

public class ConfiguracionesGeneralesTests
{
    /// <summary>
    /// With HTTP allowed, the request is served. Without it and with no forwarded header, it gets a
    /// 307 to HTTPS. A forwarded proto of https counts as already secure, so that request is served
    /// too.
    /// </summary>
    [Theory]
    [InlineData(true, null, HttpStatusCode.OK)]
    [InlineData(false, null, HttpStatusCode.TemporaryRedirect)]
    [InlineData(false, "https", HttpStatusCode.OK)]
    public async Task ConPermitirHttpSeSirveHttp_YSinElSeRedirigeAHttps(bool p_permitirHttp, string? p_protoReenviado, HttpStatusCode p_esperado)
    {
        var v_builder = Anfitrion.Constructor();
        // With the HTTPS port set to 443, the redirect Location is expected to carry no port.
        v_builder.Configuration["https_port"] = "443";
        v_builder.ConfiguraServiciosGenerales(o => o.PermitirHttp = p_permitirHttp);
        await using var v_app = v_builder.Build();
        v_app.ConfiguraMiddlewaresApi(o => o.DeshabilitarSwagger = true);
        await v_app.StartAsync();

        // A TLS-terminating proxy on this machine forwards plain HTTP with X-Forwarded-Proto.
        var v_peticion = new HttpRequestMessage(HttpMethod.Get, "/pedidos/1");
        if (p_protoReenviado != null)
        {
            v_peticion.Headers.Add("X-Forwarded-Proto", p_protoReenviado);
        }
        var v_respuesta = await v_app.GetTestClient().SendAsync(v_peticion);

        Assert.Equal(p_esperado, v_respuesta.StatusCode);
        // Only the redirect case may carry a Location header.
        Assert.Equal(p_esperado == HttpStatusCode.OK ? null : "https://localhost/pedidos/1", v_respuesta.Headers.Location?.ToString());
    }

    [Fact]
    public async Task UnaExcepcionSeRespondeConProblemDetails_YElApiSigueSirviendo()
    {
        await using var v_app = await Anfitrion.ApiAsync();
        var v_cliente = v_app.GetTestClient();

        var v_respuesta = await v_cliente.GetAsync("/pedidos/error");
        Assert.Equal(HttpStatusCode.InternalServerError, v_respuesta.StatusCode);
        Assert.Equal("application/problem+json", v_respuesta.Content.Headers.ContentType!.MediaType);
        Assert.Equal("Pedido roto", (await v_respuesta.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("detail").GetString());
        // A normal request after the failure still gets 200, so the exception did not take the
        // host down.
        Assert.Equal(HttpStatusCode.OK, (await v_cliente.GetAsync("/pedidos/1")).StatusCode);
    }

    [Fact]
    public async Task CadaPeticionDejaUnaLineaDeLog()
    {
        await using var v_app = await Anfitrion.ApiAsync();
        // The list is static and shared, so it is emptied right before the two requests to count
        // only their lines.
        Registro.Lineas.Clear();

        await v_app.GetTestClient().GetAsync("/pedidos/7");
        await v_app.GetTestClient().GetAsync("/nada");

        // Each line holds the method, the path, the matched endpoint's display name in parentheses
        // and then the status. An unmatched path shows (null) and 404.
        Assert.Equal(["GET /pedidos/7 (Dalrazo.Tests.PedidosController.Dame (Dalrazo.Tests)): 200", "GET /nada ((null)): 404"], Registro.Lineas);
    }

    [Fact]
    public async Task LaCulturaSaleDeAcceptLanguage_YPorDefectoEsEsES()
    {
        await using var v_app = await Anfitrion.ApiAsync();
        var v_cliente = v_app.GetTestClient();

        var v_peticion = new HttpRequestMessage(HttpMethod.Get, "/pedidos/1");
        v_peticion.Headers.Add("Accept-Language", "en-GB");
        var v_ingles = await v_cliente.SendAsync(v_peticion);
        Assert.Equal("en-GB", Assert.Single(v_ingles.Content.Headers.ContentLanguage));
        Assert.Equal("en-GB", (await v_ingles.Content.ReadFromJsonAsync<Pedido>())!.Cultura);

        // Without Accept-Language, both the header and the body fall back to es-ES.
        var v_espanol = await v_cliente.GetAsync("/pedidos/1");
        Assert.Equal("es-ES", Assert.Single(v_espanol.Content.Headers.ContentLanguage));
        Assert.Equal("es-ES", (await v_espanol.Content.ReadFromJsonAsync<Pedido>())!.Cultura);
    }

    /// <summary>
    /// false keeps full decoding on, so %2F in a route value becomes a slash. true leaves it
    /// encoded.
    /// </summary>
    [Theory]
    [InlineData(false, "A/B")]
    [InlineData(true, "A%2FB")]
    public async Task LosValoresDeRutaSeDecodificanDelTodo(bool p_deshabilitado, string p_esperado)
    {
        await using var v_app = await Anfitrion.ApiAsync(p_middlewares: o => o.DeshabilitarDecodingCompleto = p_deshabilitado);

        // As Kestrel does, the path reaches the app with %2F still encoded.
        var v_contexto = await v_app.GetTestServer().SendAsync(c => c.Request.Path = "/pedidos/A%2FB");

        Assert.Equal(p_esperado, JsonSerializer.Deserialize<Pedido>(v_contexto.Response.Body, JsonSerializerOptions.Web)!.Id);
    }

    [Fact]
    public async Task UnProcesoEncoladoSeEjecutaUnaVezTrasElArranque()
    {
        var v_ejecuciones = new List<Ambito>();
        // The callback is queued statically before any host exists, and each run records the
        // scoped Ambito it resolves.
        ServicioProcesosDeArranqueEncolados.Encola(p_servicios =>
        {
            v_ejecuciones.Add(p_servicios.GetRequiredService<Ambito>());
            return Task.CompletedTask;
        });

        var v_builder = Anfitrion.Constructor();
        v_builder.ConfiguraServiciosGenerales();
        await using var v_app = v_builder.Build();
        Assert.Empty(v_ejecuciones);

        await v_app.StartAsync();
        // A second host started afterwards must not run the callback again, so the count stays at
        // one.
        await using var v_otra = await Anfitrion.ApiAsync();

        Assert.Single(v_ejecuciones);
    }

    [Fact]
    public void ConversorDate_EscribeYLeeSoloLaFecha()
    {
        // A time of 18:30 is dropped on write, so only the date is written, and reading it back
        // gives midnight of that day.
        var v_json = JsonSerializer.Serialize(new Pedido { Fecha = new DateTime(2026, 12, 14, 18, 30, 0) });
        Assert.Contains("\"Fecha\":\"2026-12-14\"", v_json);
        Assert.Equal(new DateTime(2026, 12, 14), JsonSerializer.Deserialize<Pedido>(v_json)!.Fecha);

        // A null date is written as JSON null and read back as null, and a date string fills the
        // nullable property.
        var v_nulo = JsonSerializer.Serialize(new NuevoPedido { Entrega = null });
        Assert.Contains("\"Entrega\":null", v_nulo);
        Assert.Null(JsonSerializer.Deserialize<NuevoPedido>(v_nulo)!.Entrega);
        Assert.Equal(new DateTime(2026, 1, 2), JsonSerializer.Deserialize<NuevoPedido>("{\"Entrega\":\"2026-01-02\"}")!.Entrega);
    }
}
