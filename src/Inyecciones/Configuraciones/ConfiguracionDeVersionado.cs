/*
 * Registers versioning on the service collection from options given directly or taken from a
 * provider. Versionado fetches the options, creating and storing them on first use, so every
 * caller shares one instance.
 */
using Microsoft.Extensions.DependencyInjection;
using Dalrazo.Api.Configuraciones;

namespace Dalrazo.Inyecciones.Configuraciones;
public static class ConfiguracionDeVersionado
{
    public static void ConfiguraVersionado(this IServiceCollection p_servicios, OpcionesDeInyeccionDeVersionado p_opciones)
    {
        // The options object does the registration itself through its Configura method.
        p_opciones.Configura(p_servicios);
    }

    public static void ConfiguraVersionado(this IServiceCollection p_servicios, ProveedorDeOpcionesDeInyeccion p_opciones)
    {
        p_servicios.ConfiguraVersionado(p_opciones.Versionado());
    }

    public static OpcionesDeInyeccionDeVersionado Versionado(this ProveedorDeOpcionesDeInyeccion p_proveedor)
    {
        var v_opciones = p_proveedor.Dame<OpcionesDeInyeccionDeVersionado>();
        if (v_opciones == null)
        {
            v_opciones = new OpcionesDeInyeccionDeVersionado();
            p_proveedor.Asigna(v_opciones);
        }
        return v_opciones;
    }
}
