namespace Dalrazo.Inyecciones.Configuraciones;

/// <summary>
/// Proveedor de las opciones con las que se configura la aplicación.
/// </summary>
public class ProveedorDeOpcionesDeConfiguracion : ProveedorDeOpciones<IOpcionesDeConfiguracion>
{
}
