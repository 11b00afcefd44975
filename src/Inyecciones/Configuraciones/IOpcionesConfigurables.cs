namespace Dalrazo.Inyecciones.Configuraciones;

/// <summary>
/// Opciones que contienen varias configuraciones.
/// </summary>
/// <typeparam name="T">Tipo de las configuraciones.</typeparam>
public interface IOpcionesConfigurables<T>
{
    /// <summary>
    /// Incluye una configuración.
    /// </summary>
    /// <param name="p_configuracion"></param>
    void IncluyeConfiguracion(T p_configuracion);

    /// <summary>
    /// Quita todas las configuraciones del tipo indicado.
    /// </summary>
    /// <typeparam name="TConfiguracion"></typeparam>
    void QuitaConfiguraciones<TConfiguracion>() where TConfiguracion : T;
}
