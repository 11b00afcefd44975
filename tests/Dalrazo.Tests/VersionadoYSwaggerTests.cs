/*
 * Checks API versioning and the served OpenAPI document and UI. Requests with no version header
 * are expected to be served as 1.0, reported in api-supported-versions, and an unsupported
 * x-version gets 400. The second test sets the title, the file name, the UI prefix and a
 * description file. It then checks the YAML, the UI page and the document URL that page loads, and
 * how the servers entry follows forwarded headers.
 */
using System.Net;
using Microsoft.AspNetCore.TestHost;

namespace Dalrazo.Tests;

public class VersionadoYSwaggerTests
{
    [Fact]
    public async Task Versionado_SinCabeceraSirve1_0_YRechazaUnaVersionNoSoportada()
    {
        await using var v_app = await Anfitrion.ApiAsync();
        var v_cliente = v_app.GetTestClient();

        var v_respuesta = await v_cliente.GetAsync("/pedidos/1");
        Assert.Equal(HttpStatusCode.OK, v_respuesta.StatusCode);
        Assert.Equal("1.0", Assert.Single(v_respuesta.Headers.GetValues("api-supported-versions")));

        var v_peticion = new HttpRequestMessage(HttpMethod.Get, "/pedidos/1");
        v_peticion.Headers.Add("x-version", "3.0");
        Assert.Equal(HttpStatusCode.BadRequest, (await v_cliente.SendAsync(v_peticion)).StatusCode);
    }

    [Fact]
    public async Task Swagger_SirveElYamlConSuNombre_DescripcionDeFichero_UiYServidoresReenviados()
    {
        var v_fichero = Path.GetTempFileName();
        File.WriteAllText(v_fichero, "Descripción del fichero");
        await using var v_app = await Anfitrion.ApiAsync(o =>
        {
            o.Titulo = "Mi Api";
            // The name Mi Api.YAML is expected to be served as mi_api.yaml, and the default
            // api.yaml then gives 404.
            o.NombreYaml = "Mi Api.YAML";
            o.Prefijo = "ui";
            o.RutaArchivoDescripcion = v_fichero;
        });
        var v_cliente = v_app.GetTestClient();

        var v_yaml = await v_cliente.GetStringAsync("/openapi/v1/mi_api.yaml");
        Assert.StartsWith("openapi: 3.0", v_yaml);
        Assert.Contains("title: Mi Api", v_yaml);
        Assert.Contains("description: Descripción del fichero", v_yaml);
        Assert.Contains("'/pedidos/{id}':", v_yaml);
        Assert.Contains("    Bearer:\n      type: http", v_yaml);
        Assert.Contains("- url: http://localhost\n", v_yaml);
        Assert.Equal(HttpStatusCode.NotFound, (await v_cliente.GetAsync("/openapi/v1/api.yaml")).StatusCode);
        Assert.Contains("<title>Mi Api</title>", await v_cliente.GetStringAsync("/ui/index.html"));
        // The UI loads the document from its configured URL, resolved against the UI's page.
        var v_url = (await v_cliente.GetStringAsync("/ui/index.js")).Split("\"url\":\"")[1].Split('"')[0];
        Assert.Contains("title: Mi Api", await v_cliente.GetStringAsync(new Uri(new Uri("http://localhost/ui/index.html"), v_url)));

        // Sends the document request with the given headers and returns the first servers URL.
        async Task<string> Servidor(params (string, string)[] p_cabeceras)
        {
            var v_peticion = new HttpRequestMessage(HttpMethod.Get, "/openapi/v1/mi_api.yaml");
            foreach (var (v_nombre, v_valor) in p_cabeceras)
            {
                v_peticion.Headers.Add(v_nombre, v_valor);
            }
            var v_texto = await (await v_cliente.SendAsync(v_peticion)).Content.ReadAsStringAsync();
            return v_texto.Split("- url: ")[1].Split('\n')[0];
        }

        (string, string)[] v_proxy = [("X-Forwarded-Host", "api.invalid, interno"), ("X-Forwarded-Proto", "https"), ("X-Forwarded-Prefix", "tienda")];
        // Only the first of the two forwarded hosts is used, with the forwarded scheme and the
        // prefix as the path. Adding X-Forwarded-Port puts 8443 into the URL.
        Assert.Equal("https://api.invalid/tienda", await Servidor(v_proxy));
        Assert.Equal("https://api.invalid:8443/tienda", await Servidor([.. v_proxy, ("X-Forwarded-Port", "8443")]));
    }
}
