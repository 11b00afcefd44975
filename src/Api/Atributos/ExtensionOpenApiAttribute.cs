namespace Dalrazo.Api.Atributos;

/// <summary>
/// Atributo que permite añadir extensiones de clase a la documentación de un endpoint.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class ExtensionOpenApiAttribute : Attribute
{
    /// <summary>
    /// Extensión de clase.
    /// </summary>
    public string Extension { get; init; }

	/// <summary>
	/// Valor de la extensión de clase.
	/// </summary>
	public object? Valor { get; init; }

	/// <summary>
	/// Inicializa una nueva instancia de la clase <see cref="ExtensionOpenApiAttribute"/>.
	/// </summary>
	/// <param name="p_extension"></param>
	/// <param name="p_valor"></param>
	public ExtensionOpenApiAttribute(string p_extension, object? p_valor)
	{
		// Class-only and repeatable. Valor must be a legal attribute argument: a primitive,
		// string, enum, Type, or one-dimensional array of these.
		Extension = p_extension;
        Valor = p_valor;
	}
}
