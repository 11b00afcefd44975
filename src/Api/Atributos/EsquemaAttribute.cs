namespace Dalrazo.Api.Atributos;

/// <summary>
/// Atributo que permite añadir un esquema a un tipo.
/// </summary>
public class EsquemaAttribute : Attribute
{
    /// <summary>
    /// Nombre del esquema.
    /// </summary>
    public string? Nombre { get; set; }
    
    /// <summary>
    /// Inicializa una nueva instancia de la clase <see cref="EsquemaAttribute"/>.
    /// </summary>
    /// <param name="p_nombre"></param>
    public EsquemaAttribute(string p_nombre)
    {
        // With no AttributeUsage, this applies to any element, is inherited, and is allowed once.
        Nombre = p_nombre;
    }
}
