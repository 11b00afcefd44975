/*
 * Builds the example orders API in one of two ways, chosen by the "Modo" configuration value. By
 * default it uses the builder extension methods and ends with the pipeline from
 * ConfiguraMiddlewaresApi. With "Inyecciones" it fills two option providers instead: v_inyeccion
 * is passed to the service registration calls, and v_configuracion, filled after Build, to the
 * pipeline calls. The controller below keeps its orders in one static dictionary that every
 * request reads and writes.
 */
using System.Text.Json.Serialization;
using Dalrazo.Api.Atributos;
using Dalrazo.Api.Configuraciones;
using Dalrazo.Api.Filtros;
using Dalrazo.Configuraciones;
using Dalrazo.Inyecciones.Configuraciones;
using Dalrazo.Jsons.Conversores;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

// Ejemplo de api con Dalrazo. Por defecto se configura con los constructores (Configura… sobre el
// builder); con "--Modo Inyecciones", con los proveedores de opciones.
var builder = WebApplication.CreateBuilder(args);

// La autenticación es parte del anfitrión: sin token, la acción [Authorize] responde 401.
builder.Services.AddAuthentication().AddBearerToken();

// Any other value, including a missing key (null), takes this path.
if (builder.Configuration["Modo"] != "Inyecciones")
{
    builder.ConfiguraServiciosGenerales(o => o.PermitirHttp = true);
    builder.ConfiguraVersionado();
    builder.ConfiguraSwagger(o => o.Titulo = "Pedidos");
    builder.ConfiguraLotes();

    // Run blocks until the host shuts down; the return then keeps the provider setup below from
    // building a second host.
    builder.Build().ConfiguraMiddlewaresApi().Run();
    return;
}

var v_inyeccion = new ProveedorDeOpcionesDeInyeccion();
v_inyeccion.Versionado().Usa();
var v_documentacion = new OpcionesDeDocumentacion { Habilitada = true, Titulo = "Pedidos", Descripcion = "Api de ejemplo", Ruta = "AppData/Documentacion", RutaUI = "docs" };
var v_opcionesDeDocumentacion = v_inyeccion.Documentacion();
v_opcionesDeDocumentacion.Usa(ref v_documentacion);
v_opcionesDeDocumentacion.IncluyeFiltroDeDocumento<FiltroDeDocumentoIncluyeExtensiones>();
v_opcionesDeDocumentacion.IncluyeFiltroDeDocumento<FiltroDeOperacionBatch>("/batch");
v_opcionesDeDocumentacion.IncluyeFiltroDeOperacion<FiltroDeCabeceraDeRespuesta>();
v_opcionesDeDocumentacion.IncluyeFiltroDeOperacion<FiltroDeOperacionEliminaTipoDeContenidoTexto>();
v_opcionesDeDocumentacion.IncluyeFiltroDeOperacion<FiltroDeOperacionEnlaceDocumentacion>();
v_opcionesDeDocumentacion.IncluyeFiltroDeOperacion<FiltroDeOperacionVerificaAutorizacion>();
v_opcionesDeDocumentacion.IncluyeFiltroDeEsquema<FiltroDeFormatoDate>();

builder.Services.AddControllers();
builder.Services.ConfiguraVersionado(v_inyeccion);
builder.Services.ConfiguraDocumentacion(v_inyeccion);

var app = builder.Build();
var v_configuracion = new ProveedorDeOpcionesDeConfiguracion();
v_configuracion.Documentacion().Usa();
v_configuracion.Middlewares().IncluyeLotes(0);

// Los lotes van antes del enrutado, para que se enruten sus peticiones.
app.ConfiguraMiddlewares(v_configuracion);
app.UseRouting();
// Authorization comes after UseRouting so that it sees the chosen endpoint and its [Authorize]
// metadata; the other order would not challenge Borra.
app.UseAuthorization();
app.ConfiguraDocumentacion(v_configuracion);
app.MapControllers();
app.Run();

/// <summary>
/// Pedidos de ejemplo, guardados en memoria.
/// </summary>
[ApiController]
[Route("pedidos")]
[ExtensionOpenApi("x-apigen-titulo", "Pedidos")]
public class PedidosController : ControllerBase
{
    /// <summary>
    /// Static because a new controller instance is created for each request; it starts with one
    /// order, "1".
    /// </summary>
    private static readonly Dictionary<string, Pedido> pedidos = new()
    {
        ["1"] = new Pedido { Id = "1", Cliente = "Ana", Fecha = new DateTime(2026, 12, 14) },
    };

    [HttpGet("{id}")]
    [DescripcionRuta("Devuelve un pedido por su **identificador**.")]
    [EnlaceDocumentacion("Guía de pedidos", "https://docs.invalid/pedidos")]
    [ProduceCabeceraDeRespuesta(200, typeof(int), "x-total", "Número de pedidos")]
    [ProduceCabeceraDeRespuesta(200, typeof(Paginacion), "x-paginacion")]
    public Pedido Dame(string id)
    {
        // x-total counts every stored order, not the one returned: 1 with just the seed, 2 after
        // one POST with a new Id.
        Response.Headers["x-total"] = pedidos.Count.ToString();
        // An unknown id throws rather than returning NotFound, so the status depends on how the
        // pipeline handles exceptions.
        return pedidos.TryGetValue(id, out var v_pedido) ? v_pedido : throw new KeyNotFoundException($"No existe el pedido {id}");
    }

    [HttpPost]
    public Pedido Crea(Pedido p_pedido)
    {
        // An Id that already exists overwrites that order, so a POST with Id "1" replaces the
        // seed.
        pedidos[p_pedido.Id] = p_pedido;
        return p_pedido;
    }

    [Authorize]
    [HttpDelete("{id}")]
    public IActionResult Borra(string id)
    {
        // Remove returns false for an unknown id, which gives 404; a removed order gives 204.
        return pedidos.Remove(id) ? NoContent() : NotFound();
    }
}

[Esquema("pedido")]
public class Pedido
{
    public string Id { get; set; } = "";

    public string Cliente { get; set; } = "";

    /// <summary>
    /// Written and read as "yyyy-MM-dd", so a time of 10:30 is dropped on output and reads back as
    /// midnight.
    /// </summary>
    [JsonConverter(typeof(ConversorDate))]
    public DateTime Fecha { get; set; }
}

public class Paginacion
{
    public int Pagina { get; set; }

    public int Total { get; set; }
}
