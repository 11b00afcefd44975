using Microsoft.AspNetCore.Builder;
using Dalrazo.Configuraciones;
using static Dalrazo.Mvc.Configuraciones.OpcionesDeConfiguracionDeMiddlewares;

namespace Dalrazo.Inyecciones.Configuraciones;
public static class ConfiguracionDeMiddlewares
{
    /// <summary>
    /// Registers the batching step. The position is only kept on the entry; this class does not use
    /// it.
    /// </summary>
    public static void IncluyeLotes(this Dalrazo.Mvc.Configuraciones.OpcionesDeConfiguracionDeMiddlewares p_opciones, int posicion)
    {
        ((IOpcionesConfigurables<IConfiguracion>)p_opciones).IncluyeConfiguracion(new ConfiguracionLotes(posicion));
    }
    /// <summary>
    /// Removes every ConfiguracionLotes entry, whatever its position.
    /// </summary>
    public static void QuitaLotes(this Dalrazo.Mvc.Configuraciones.OpcionesDeConfiguracionDeMiddlewares p_opciones)
    {
        ((IOpcionesConfigurables<IConfiguracion>)p_opciones).QuitaConfiguraciones<ConfiguracionLotes>();
    }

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
