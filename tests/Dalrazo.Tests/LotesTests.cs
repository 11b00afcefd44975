/*
 * Exercises the batch endpoint. A multipart/mixed body whose parts are raw HTTP requests is posted
 * to one route, and the answer is a multipart/batch body holding one response per part, in order.
 * Lote builds such a body, and Partes splits the answer back into parts. The tests check that each
 * inner request runs through the same pipeline as an outer one, gets its own DI scope and receives
 * the outer credentials. They also check that a non-multipart body is refused and that the route
 * can be moved and is documented.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Text.RegularExpressions;
using Dalrazo.Configuraciones;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.BearerToken;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Dalrazo.Tests;

public class LotesTests
{
    private static MultipartContent Lote(params string[] p_peticiones)
    {
        var v_lote = new MultipartContent("mixed", "lote");
        foreach (var v_peticion in p_peticiones)
        {
            var v_parte = new StringContent(v_peticion);
            // Each part is typed as an HTTP request message.
            v_parte.Headers.ContentType = MediaTypeHeaderValue.Parse("application/http; msgtype=request");
            v_lote.Add(v_parte);
        }
        return v_lote;
    }

    /// <summary>
    /// Splits on boundary lines made of --batch_ followed by hex digits and dashes, with an
    /// optional -- on the closing one. The [1..^1] range drops the text before the first boundary
    /// and after the last. For example, X--batch_ab\r\nP1--batch_ab\r\nP2--batch_ab--\r\n splits
    /// into X, P1, P2 and an empty string, leaving P1 and P2.
    /// </summary>
    private static string[] Partes(string p_respuesta) => Regex.Split(p_respuesta, "--batch_[0-9a-f-]+(?:--)?\r\n")[1..^1];

    [Fact]
    public async Task UnLoteResponde_EnOrden_CadaPeticionPasadaPorElResto_YRechazaOtroCuerpo()
    {
        await using var v_app = await Anfitrion.ApiAsync(p_servicios: b => b.ConfiguraLotes());
        var v_cliente = v_app.GetTestClient();

        var v_respuesta = await v_cliente.PostAsync("/batch", Lote(
            "GET /pedidos/1 HTTP/1.1\r\nHost: localhost\r\n\r\n",
            "GET /nada HTTP/1.1\r\n\r\n",
            "POST /pedidos HTTP/1.1\r\nContent-Type: application/json\r\n\r\n{\"cliente\":\"Ana\"}"));

        Assert.Equal(HttpStatusCode.OK, v_respuesta.StatusCode);
        Assert.Equal("multipart/batch", v_respuesta.Content.Headers.ContentType!.MediaType);
        var v_partes = Partes(await v_respuesta.Content.ReadAsStringAsync());
        Assert.Equal(3, v_partes.Length);
        Assert.All(v_partes, p => Assert.StartsWith("Content-Type: application/http; msgtype=response\r\n\r\nHTTP/1.1 ", p));
        Assert.Contains("HTTP/1.1 200 OK\r\n", v_partes[0]);
        Assert.Contains("\"id\":\"1\"", v_partes[0]);
        // The version and language headers show that the inner request passed through the same
        // middleware as an outer one.
        Assert.Contains("api-supported-versions: 1.0\r\n", v_partes[0]);
        Assert.Contains("Content-Language: es-ES\r\n", v_partes[0]);
        Assert.Contains("HTTP/1.1 404 Not Found\r\n", v_partes[1]);
        Assert.Contains("\"cliente\":\"Ana\"", v_partes[2]);

        // A JSON body instead of multipart is refused with 400.
        var v_json = await v_cliente.PostAsync("/batch", new StringContent("{}", null, "application/json"));
        Assert.Equal(HttpStatusCode.BadRequest, v_json.StatusCode);
    }

    [Fact]
    public async Task CadaPeticionDelLoteTieneSuPropioAmbito()
    {
        await using var v_app = await Anfitrion.ApiAsync();
        var v_peticion = "GET /pedidos/ambito HTTP/1.1\r\n\r\n";

        var v_respuesta = await v_app.GetTestClient().PostAsync("/batch", Lote(v_peticion, v_peticion));

        // Splitting a part on blank lines gives its own headers, then the inner status line and
        // headers, then the body. The body holds the scope seen by that request.
        var v_ambitos = Partes(await v_respuesta.Content.ReadAsStringAsync()).Select(p => p.Split("\r\n\r\n")[2]).ToArray();
        Assert.Equal(2, v_ambitos.Length);
        Assert.NotEqual(v_ambitos[0], v_ambitos[1]);
    }

    [Fact]
    public async Task LaRutaDeLotesSeCambia_YSeDocumenta()
    {
        await using var v_app = await Anfitrion.ApiAsync(p_servicios: b => b.ConfiguraLotes(o => o.Ruta = "/lotes"));
        var v_cliente = v_app.GetTestClient();

        var v_respuesta = await v_cliente.PostAsync("/lotes", Lote("GET /pedidos/1 HTTP/1.1\r\n\r\n"));

        Assert.Contains("HTTP/1.1 200 OK", await v_respuesta.Content.ReadAsStringAsync());
        // With the route moved, the default /batch gives 404.
        Assert.Equal(HttpStatusCode.NotFound, (await v_cliente.PostAsync("/batch", Lote("GET /pedidos/1 HTTP/1.1\r\n\r\n"))).StatusCode);
        Assert.Contains("  /lotes:\n    summary: Solicitudes por lotes\n    description: Realiza multiples solicitudes como una única.\n    post:", await v_cliente.GetStringAsync("/openapi/v1/api.yaml"));
    }

    [Fact]
    public async Task CadaPeticionDelLoteRecibeLasCredencialesDelLote()
    {
        await using var v_app = await Anfitrion.ApiAsync();
        // The bearer scheme's own protector mints a token for a ticket with one name claim that
        // expires in five minutes.
        var v_bearer = v_app.Services.GetRequiredService<IOptionsMonitor<BearerTokenOptions>>().Get(BearerTokenDefaults.AuthenticationScheme);
        var v_ticket = new AuthenticationTicket(new ClaimsPrincipal(new ClaimsIdentity([new Claim(ClaimTypes.Name, "Ana")], "prueba")),
            new AuthenticationProperties { ExpiresUtc = DateTimeOffset.UtcNow.AddMinutes(5) }, BearerTokenDefaults.AuthenticationScheme);
        var v_peticion = new HttpRequestMessage(HttpMethod.Post, "/batch") { Content = Lote("GET /privado HTTP/1.1\r\n\r\n") };
        // Only the outer request carries the token. The inner GET has no Authorization header, yet
        // /privado answers 200.
        v_peticion.Headers.Authorization = new("Bearer", v_bearer.BearerTokenProtector.Protect(v_ticket));

        var v_respuesta = await v_app.GetTestClient().SendAsync(v_peticion);

        Assert.Contains("HTTP/1.1 200 OK", Partes(await v_respuesta.Content.ReadAsStringAsync()).Single());
    }
}
