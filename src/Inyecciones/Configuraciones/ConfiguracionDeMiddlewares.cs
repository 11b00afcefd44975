/*
 * Extension methods that apply the middleware options to the application pipeline. They fetch the
 * options from a configuration provider, creating and storing them on first use. IncluyeLotes and
 * QuitaLotes add or remove the batch step, which is a ConfiguracionLotes entry in the options'
 * list of configurations.
 */
using Microsoft.AspNetCore.Builder;
using Dalrazo.Configuraciones;
using static Dalrazo.Mvc.Configuraciones.OpcionesDeConfiguracionDeMiddlewares;

namespace Dalrazo.Inyecciones.Configuraciones;
public static class ConfiguracionDeMiddlewares
{
    public static void ConfiguraMiddlewares(this IApplicationBuilder p_aplicacion, Dalrazo.Mvc.Configuraciones.OpcionesDeConfiguracionDeMiddlewares p_opciones)
    {
        p_opciones.Configura(p_aplicacion);
    }

    public static void ConfiguraMiddlewares(this IApplicationBuilder p_aplicacion, ProveedorDeOpcionesDeConfiguracion p_opciones)
    {
        p_aplicacion.ConfiguraMiddlewares(p_opciones.Middlewares());
    }

    /// <summary>
    /// Retorna las opciones de middlewares guardadas en el proveedor; si no hay ninguna, crea y guarda
    /// unas nuevas antes, de modo que todas las llamadas comparten la misma instancia.
    /// </summary>
    public static Dalrazo.Mvc.Configuraciones.OpcionesDeConfiguracionDeMiddlewares Middlewares(this ProveedorDeOpcionesDeConfiguracion p_proveedor)
    {
        var v_opciones = p_proveedor.Dame<Dalrazo.Mvc.Configuraciones.OpcionesDeConfiguracionDeMiddlewares>();
        if (v_opciones == null)
        {
            v_opciones = new Dalrazo.Mvc.Configuraciones.OpcionesDeConfiguracionDeMiddlewares();
            p_proveedor.Asigna(v_opciones);
        }
        return v_opciones;
    }

    public static void IncluyeLotes(this Dalrazo.Mvc.Configuraciones.OpcionesDeConfiguracionDeMiddlewares p_opciones, int posicion)
    {
        ((IOpcionesConfigurables<IConfiguracion>)p_opciones).IncluyeConfiguracion(new ConfiguracionLotes(posicion));
    }
    public static void QuitaLotes(this Dalrazo.Mvc.Configuraciones.OpcionesDeConfiguracionDeMiddlewares p_opciones)
    {
        ((IOpcionesConfigurables<IConfiguracion>)p_opciones).QuitaConfiguraciones<ConfiguracionLotes>();
    }

    /// <summary>
    /// A configuration step that records a position and, when applied, calls UsaLotes on the
    /// application.
    /// </summary>
    class ConfiguracionLotes : IConfiguracion
    {
        public int Posicion { get; set; }
        public ConfiguracionLotes(int posicion)
        {
            Posicion = posicion;
        }
        public void Configura(IApplicationBuilder p_aplicacion)
        {
            p_aplicacion.UsaLotes();
        }
    }
}
