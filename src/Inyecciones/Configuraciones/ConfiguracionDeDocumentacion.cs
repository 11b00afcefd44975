/*
 * Extension methods that apply documentation options to the service collection or to the
 * application pipeline. The options come either directly or from a provider. Each provider
 * overload fetches its options through Documentacion and passes them to the direct overload, which
 * calls the options' own Configura.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Dalrazo.Api.Configuraciones;

namespace Dalrazo.Inyecciones.Configuraciones;
public static class ConfiguracionDeDocumentacion
{
    /// <summary>
    /// Delegates the whole registration to the options object.
    /// </summary>
    public static void ConfiguraDocumentacion(this IServiceCollection p_servicios, OpcionesDeInyeccionDeDocumentacion p_opciones)
    {
        p_opciones.Configura(p_servicios);
    }

    public static void ConfiguraDocumentacion(this IServiceCollection p_servicios, ProveedorDeOpcionesDeInyeccion p_opciones)
    {
        p_servicios.ConfiguraDocumentacion(p_opciones.Documentacion());
    }

    public static void ConfiguraDocumentacion(this IApplicationBuilder p_aplicacion, OpcionesDeConfiguracionDeDocumentacion p_opciones)
    {
        p_opciones.Configura(p_aplicacion);
    }

    public static void ConfiguraDocumentacion(this IApplicationBuilder p_aplicacion, ProveedorDeOpcionesDeConfiguracion p_opciones)
    {
        p_aplicacion.ConfiguraDocumentacion(p_opciones.Documentacion());
    }

    public static OpcionesDeConfiguracionDeDocumentacion Documentacion(this ProveedorDeOpcionesDeConfiguracion p_proveedor)
    {
        // Get-or-create: the first call stores a new instance in the provider, so later calls and
        // later edits all act on that same object.
        var v_opciones = p_proveedor.Dame<OpcionesDeConfiguracionDeDocumentacion>();
        if(v_opciones==null)
        {
            v_opciones = new OpcionesDeConfiguracionDeDocumentacion();
            p_proveedor.Asigna(v_opciones);
        }
        return v_opciones;
    }
    /// <summary>
    /// Same get-or-create pattern as above, for the service-registration options.
    /// </summary>
    public static OpcionesDeInyeccionDeDocumentacion Documentacion(this ProveedorDeOpcionesDeInyeccion p_proveedor)
    {
        var v_opciones = p_proveedor.Dame<OpcionesDeInyeccionDeDocumentacion>();
        if (v_opciones == null)
        {
            v_opciones = new OpcionesDeInyeccionDeDocumentacion();
            p_proveedor.Asigna(v_opciones);
        }
        return v_opciones;
    }
}
