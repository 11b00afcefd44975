namespace Dalrazo.Inyecciones.Configuraciones;

/// <summary>
/// Opciones que contienen como mucho una configuración.
/// </summary>
/// <typeparam name="T">Tipo de la configuración.</typeparam>
public interface IOpcionesConfigurablesUnicas<T>
{
    /// <summary>
    /// Configuración actual; null cuando no hay ninguna.
    /// </summary>
    T? Configuracion { get; set; }
}
