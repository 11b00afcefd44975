/*
 * Test host helpers. Constructor makes a builder on the in-memory TestServer with a scoped Ambito,
 * bearer authentication and Registro as the only log provider. ApiAsync and InyeccionAsync build
 * the library's two setup ways on top of it and start the host. Registro keeps the lines written
 * through ServicioLogs so tests can read what the endpoint logging wrote. The controllers and
 * models below are what those hosts serve and document: actions that throw, report the request
 * culture, take services by injection, require authorization, or belong only to version 2.0.
 */
using System.Collections.Concurrent;
using System.Data;
using System.Globalization;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using Dalrazo.Api.Atributos;
using Dalrazo.Configuraciones;
using Dalrazo.Inyecciones.Configuraciones;
using Dalrazo.Jsons.Conversores;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

// The library keeps start-up processes in a static queue, so test hosts run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dalrazo.Tests;

/// <summary>
/// Builds in-memory APIs the way a caller of the library does, with the controllers below.
/// </summary>
public static class Anfitrion
{
    public static WebApplicationBuilder Constructor()
    {
        // The application name is the test assembly, so MVC discovers the controllers declared
        // here rather than in the test runner's entry assembly.
        var v_builder = WebApplication.CreateBuilder(new WebApplicationOptions { ApplicationName = typeof(Anfitrion).Assembly.GetName().Name });
        v_builder.WebHost.UseTestServer();
        v_builder.Logging.ClearProviders().AddProvider(new Registro());
        // Scoped, so each request gets its own Ambito and Id; DameAmbito shows which scope served
        // a request.
        v_builder.Services.AddScoped<Ambito>();
        v_builder.Services.AddAuthentication().AddBearerToken();
        return v_builder;
    }

    /// <summary>
    /// The builder way: general services, versioning and Swagger, then what the test adds, then the
    /// whole pipeline of ConfiguraMiddlewaresApi.
    /// </summary>
    public static async Task<WebApplication> ApiAsync(Action<ConfiguracionesSwagger.OpcionesSwagger>? p_swagger = null, Action<WebApplicationBuilder>? p_servicios = null, Action<ConfiguracionesGenerales.OpcionesMiddlewares>? p_middlewares = null)
    {
        var v_builder = Constructor();
        v_builder.ConfiguraServiciosGenerales(o => o.PermitirHttp = true);
        v_builder.ConfiguraVersionado();
        v_builder.ConfiguraSwagger(p_swagger);
        // Runs after the library's registrations and before Build, so a test can add or replace
        // services.
        p_servicios?.Invoke(v_builder);
        var v_app = v_builder.Build();
        v_app.ConfiguraMiddlewaresApi(p_middlewares);
        // StartAsync returns once the host has started, unlike Run, leaving the test free to send
        // requests and stop the host.
        await v_app.StartAsync();
        return v_app;
    }

    /// <summary>
    /// The provider way, with the middlewares placed before routing as the example does.
    /// </summary>
    public static async Task<WebApplication> InyeccionAsync(ProveedorDeOpcionesDeInyeccion p_inyeccion, ProveedorDeOpcionesDeConfiguracion p_configuracion)
    {
        var v_builder = Constructor();
        v_builder.Services.AddControllers();
        v_builder.Services.ConfiguraVersionado(p_inyeccion);
        v_builder.Services.ConfiguraDocumentacion(p_inyeccion);
        var v_app = v_builder.Build();
        // Placed ahead of UseRouting, so requests produced by these middlewares still pass through
        // routing and authorization.
        v_app.ConfiguraMiddlewares(p_configuracion);
        v_app.UseRouting();
        v_app.UseAuthorization();
        v_app.ConfiguraDocumentacion(p_configuracion);
        v_app.MapControllers();
        await v_app.StartAsync();
        return v_app;
    }
}

/// <summary>
/// Keeps every log line written through the host's loggers.
/// </summary>
public sealed class Registro : ILoggerProvider, ILogger
{
    /// <summary>
    /// Static and shared by every host, so lines from earlier tests remain unless a test clears the
    /// queue.
    /// </summary>
    public static ConcurrentQueue<string> Lineas { get; } = new();

    /// <summary>
    /// Only ServicioLogs's category gets this logger; all others get the null logger. Lineas
    /// therefore holds only lines from IServicioLogs.Informa, for example one starting "GET
    /// /pedidos/1 (" and ending ": 200".
    /// </summary>
    public ILogger CreateLogger(string p_categoria) => p_categoria == typeof(Dalrazo.Mvc.Servicios.Logs.ServicioLogs).FullName ? this : Microsoft.Extensions.Logging.Abstractions.NullLogger.Instance;

    /// <summary>
    /// Stores the formatted message only; the level and exception are not kept apart from it.
    /// </summary>
    public void Log<TState>(LogLevel p_nivel, EventId p_id, TState p_estado, Exception? p_excepcion, Func<TState, Exception?, string> p_formato) => Lineas.Enqueue(p_formato(p_estado, p_excepcion));

    public bool IsEnabled(LogLevel p_nivel) => true;

    public IDisposable? BeginScope<TState>(TState p_estado) where TState : notnull => null;

    public void Dispose() { }
}

[ApiController, Route("pedidos"), ExtensionOpenApi("x-titulo", "Pedidos")]
public class PedidosController : ControllerBase
{
    [HttpGet("{id}"), ProducesResponseType<Pedido>(200), ProducesResponseType(404)]
    [DescripcionRuta("Lee un pedido."), EnlaceDocumentacion("Guía", "https://docs.invalid/pedidos")]
    [ProduceCabeceraDeRespuesta(200, typeof(int), "x-total"), ProduceCabeceraDeRespuesta(200, typeof(Info), "x-info")]
    public Pedido Dame(string id) => id == "error" ? throw new InvalidOperationException("Pedido roto") : new() { Id = id, Cultura = CultureInfo.CurrentCulture.Name };

    [HttpPost]
    public Pedido Crea(NuevoPedido p_nuevo) => new() { Id = "nuevo", Cliente = p_nuevo.Cliente };

    [HttpGet("ambito")]
    public Guid DameAmbito([FromServices] Ambito p_ambito) => p_ambito.Id;

    [HttpGet("texto")]
    public string Texto() => "texto";

    /// <summary>
    /// [FromServices] resolves a required service, so this action fails unless a test registers an
    /// IDbConnection.
    /// </summary>
    [HttpGet("conexion")]
    public int Conexion([FromServices] IDbConnection p_conexion) => 0;

    [Authorize, HttpDelete("{id}")]
    public IActionResult Borra(string id) => NoContent();
}

/// <summary>
/// Authorize on the class covers both actions: Lee answers 401 without a token, while
/// AllowAnonymous lets Publico return 2.
/// </summary>
[ApiController, Route("privado"), Authorize]
public class PrivadoController : ControllerBase
{
    [HttpGet]
    public int Lee() => 1;

    [HttpGet("publico"), AllowAnonymous]
    public int Publico() => 2;
}

/// <summary>
/// Version 2.0 alone, so only its own documents hold these schemas.
/// </summary>
[ApiController, Route("paginas"), Asp.Versioning.ApiVersion("2.0")]
public class PaginasController : ControllerBase
{
    [HttpGet("pedidos")]
    public Pagina<Pedido> Pedidos() => new();

    [HttpGet("lineas")]
    public Pagina<Linea> Lineas() => new();

    [HttpGet("info")]
    public Info DameInfo() => new();

    /// <summary>
    /// Otro.Info has the same simple name as Info, and this controller returns both.
    /// </summary>
    [HttpGet("otra")]
    public Otro.Info DameOtra() => new();
}

public class Pagina<T>
{
    public List<T> Elementos { get; set; } = [];
}

[Esquema("PedidoEsquema")]
public class Pedido
{
    public string Id { get; set; } = "";
    public string? Cliente { get; set; }
    public string? Cultura { get; set; }
    [JsonConverter(typeof(ConversorDate))]
    public DateTime Fecha { get; set; }
    /// <summary>
    /// Unlike Fecha, this property has no ConversorDate, so it keeps the serializer's default
    /// date-and-time format.
    /// </summary>
    public DateTime Creado { get; set; }
    public List<Linea> Lineas { get; set; } = [];
}

[DataContract(Name = "LineaContrato")]
public class Linea
{
    public int Cantidad { get; set; }
}

public class NuevoPedido
{
    public string Cliente { get; set; } = "";
    [JsonConverter(typeof(ConversorDate))]
    public DateTime? Entrega { get; set; }
}

public class Info
{
    public int A { get; set; }
    public string B { get; set; } = "";
}

public class Ambito
{
    public Guid Id { get; } = Guid.NewGuid();
}
