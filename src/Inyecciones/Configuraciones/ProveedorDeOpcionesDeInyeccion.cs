namespace Dalrazo.Inyecciones.Configuraciones;

/// <summary>
/// Proveedor de las opciones con las que se configuran los servicios del api.
/// </summary>
public class ProveedorDeOpcionesDeInyeccion : ProveedorDeOpciones<IOpcionesDeInyeccion>
{
}
