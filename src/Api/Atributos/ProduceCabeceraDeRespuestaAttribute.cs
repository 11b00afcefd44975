namespace Dalrazo.Api.Atributos;

/// <summary>
/// Atributo que permite añadir documentación de cabeceras de respuesta a un endpoint.
/// </summary>
[AttributeUsage(AttributeTargets.Method, AllowMultiple = true, Inherited = true)]
public class ProduceCabeceraDeRespuestaAttribute : Attribute
{
    /// <summary>
    /// Inicializa una nueva instancia de la clase <see cref="ProduceCabeceraDeRespuestaAttribute"/>.
    /// </summary>
    /// <param name="p_codigo">Código de respuesta.</param>
    /// <param name="p_tipo">Tipo del modelo de respuesta.</param>
    /// <param name="p_nombre">Nombre de la cabecera.</param>
    /// <param name="p_descripcion">Descripción de la cabecera.</param>
    public ProduceCabeceraDeRespuestaAttribute(int p_codigo, Type p_tipo, string p_nombre, string? p_descripcion = null)
    {
        // A null name throws when the attribute is instantiated through reflection, not at compile
        // time. The attribute is repeatable and inherited by overriding methods, so use one per
        // header and status code, such as 200.
        Nombre = p_nombre ?? throw new ArgumentNullException(nameof(p_nombre));
        Codigo = p_codigo;
        Tipo = p_tipo;
        Descripcion = p_descripcion;
    }

    /// <summary>
    /// Descripción de la cabecera.
    /// </summary>
    public string? Descripcion { get; set; }

    /// <summary>
    /// Código de respuesta.
    /// </summary>
    public int Codigo { get; set; }

    /// <summary>
    /// Nombre de la cabecera.
    /// </summary>
    public string Nombre { get; set; }

    /// <summary>
    /// Tipo del modelo de respuesta.
    /// </summary>
    public Type Tipo { get; set; }
}
