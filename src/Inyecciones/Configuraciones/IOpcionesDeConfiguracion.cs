namespace Dalrazo.Inyecciones.Configuraciones;

/// <summary>
/// Opciones que configuran la aplicación y que guarda un <see cref="ProveedorDeOpcionesDeConfiguracion"/>.
/// </summary>
public interface IOpcionesDeConfiguracion
{
}
