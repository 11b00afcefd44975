using Microsoft.AspNetCore.Builder;
using Dalrazo.Inyecciones.Configuraciones;

namespace Dalrazo.Mvc.Configuraciones;

/// <summary>
/// Opciones de configuración de los middlewares, aplicados en el orden en que se incluyen.
/// </summary>
public class OpcionesDeConfiguracionDeMiddlewares : IOpcionesDeConfiguracion, IOpcionesConfigurables<OpcionesDeConfiguracionDeMiddlewares.IConfiguracion>
{
    private readonly List<IConfiguracion> configuraciones = [];

    void IOpcionesConfigurables<IConfiguracion>.IncluyeConfiguracion(IConfiguracion p_configuracion)
    {
        configuraciones.Add(p_configuracion);
    }

    void IOpcionesConfigurables<IConfiguracion>.QuitaConfiguraciones<TConfiguracion>()
    {
        configuraciones.RemoveAll(p_configuracion => p_configuracion is TConfiguracion);
    }

    /// <summary>
    /// Aplica cada configuración a la aplicación, en el orden en que se incluyó.
    /// </summary>
    /// <param name="p_aplicacion"></param>
    internal void Configura(IApplicationBuilder p_aplicacion)
    {
        foreach (var v_configuracion in configuraciones)
        {
            v_configuracion.Configura(p_aplicacion);
        }
    }

    /// <summary>
    /// Configuración de un middleware.
    /// </summary>
    public interface IConfiguracion
    {
        /// <summary>
        /// Añade el middleware a la aplicación.
        /// </summary>
        /// <param name="p_aplicacion"></param>
        void Configura(IApplicationBuilder p_aplicacion);
    }
}
