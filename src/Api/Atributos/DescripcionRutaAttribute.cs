namespace Dalrazo.Api.Atributos;

/// <summary>
/// Atributo que permite añadir una descripción (en formato Markdown) a un endpoint.
/// </summary>
[AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
public class DescripcionRutaAttribute : Attribute
{
    /// <summary>
    /// Descripción del endpoint.
    /// </summary>
    public string Descripcion { get; init; }

    /// <summary>
    /// Inicializa una nueva instancia de la clase <see cref="DescripcionRutaAttribute"/>.
    /// </summary>
    /// <param name="p_descripcion"></param>
    public DescripcionRutaAttribute(string p_descripcion)
    {
        // Allowed once per method. The Markdown text is stored unchanged.
        Descripcion = p_descripcion;
    }
}
