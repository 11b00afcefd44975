using Asp.Versioning;
using Microsoft.Extensions.DependencyInjection;
using Dalrazo.Inyecciones.Configuraciones;

namespace Dalrazo.Api.Configuraciones;

/// <summary>
/// Opciones de inyección de versionado para <b>Dalrazo Framework.</b>
/// </summary>
/// <remarks>
/// El estado de estas opciones se encuentra en <see cref="Dalrazo.Api.ConfiguracionDelApi.VersionadoInyectado"/>.
/// </remarks>
public class OpcionesDeInyeccionDeVersionado : IOpcionesDeInyeccion, IOpcionesConfigurablesUnicas<OpcionesDeInyeccionDeVersionado.IConfiguracion>
{
    private IConfiguracion? configuracion;
    IConfiguracion? IOpcionesConfigurablesUnicas<IConfiguracion>.Configuracion
    {
        get => configuracion;
        set => configuracion = value;
    }

    /// <summary>
    /// Elimina la configuración.
    /// </summary>
    public void Quita() => configuracion = null;
    
    /// <summary>
    /// Utiliza esta configuración para el versionado.
    /// </summary>
    public void Usa()
    {
        // Replaces any earlier configuration. Without this call no versioning is registered, and
        // an enabled documentation setup then fails to resolve the version provider.
        configuracion = new Configuracion();
    }
    
    /// <summary>
    /// Configura el api.
    /// </summary>
    /// <param name="p_servicios"></param>
    internal void Configura(IServiceCollection p_servicios)
    {
        configuracion?.Configura(p_servicios);
    }

    /// <summary>
    /// Configuración del versionado.
    /// </summary>
    public interface IConfiguracion
    {
        /// <summary>
        /// Configura el api.
        /// </summary>
        /// <param name="p_servicios"></param>
        void Configura(IServiceCollection p_servicios);
    }
    
    /// <summary>
    /// Configuración de versionado.
    /// </summary>
    private class Configuracion : IConfiguracion
    {
        /// <summary>
        /// Inicializa una nueva instancia de la clase <see cref="Configuracion"/>.
        /// </summary>
        public Configuracion()
        {
        }

        /// <summary>
        /// Configura el api.
        /// </summary>
        /// <param name="p_servicios"></param>
        public void Configura(IServiceCollection p_servicios)
        {
            IncluyeVersionado(p_servicios);
        }

        /// <summary>
        /// Incluye el versionado en el api.
        /// </summary>
        /// <param name="p_servicios"></param>
        private void IncluyeVersionado(IServiceCollection p_servicios)
        {
            p_servicios.AddApiVersioning(p_configuracion =>
            {
                // Requests without a version header are treated as 1.0. ReportApiVersions adds
                // supported and deprecated version headers to responses.
                p_configuracion.DefaultApiVersion = ApiVersion.Default;
                p_configuracion.AssumeDefaultVersionWhenUnspecified = true;
                p_configuracion.ReportApiVersions = true;
                // The version is read only from the "x-version" request header. Query strings and
                // URL segments are ignored.
                p_configuracion.ApiVersionReader = new HeaderApiVersionReader("x-version");
            }).AddApiExplorer(options =>
            {
                //para normalizar el formato de la versión
                options.GroupNameFormat = "'v'VVV";
            });

            //para que se puedan generar tipos más complejos para openapi
            p_servicios.AddEndpointsApiExplorer();
        }
    }
}
