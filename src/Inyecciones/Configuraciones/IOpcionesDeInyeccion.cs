namespace Dalrazo.Inyecciones.Configuraciones;

/// <summary>
/// Opciones que configuran los servicios del api y que guarda un <see cref="ProveedorDeOpcionesDeInyeccion"/>.
/// </summary>
public interface IOpcionesDeInyeccion
{
}
