namespace Dalrazo.Api.Atributos;

/// <summary>
/// Atributo que permite añadir un enlace a la documentación de un endpoint.
/// </summary>
[AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
public class EnlaceDocumentacionAttribute : Attribute
{
    private readonly string descripcion;
    private readonly string url;

    /// <summary>
    /// Descripción del enlace.
    /// </summary>
    public string Descripcion => descripcion;

    /// <summary>
    /// Url del enlace.
    /// </summary>
    public string Url => url;

    /// <summary>
    /// Inicializa una nueva instancia de la clase <see cref="EnlaceDocumentacionAttribute"/>.
    /// </summary>
    /// <param name="p_descripcion"></param>
    /// <param name="p_url"></param>
    public EnlaceDocumentacionAttribute(string p_descripcion, string p_url)
    {
        // Allowed once per method. Both values are fixed at construction and exposed read-only.
        descripcion = p_descripcion;
        url = p_url;
    }
}
