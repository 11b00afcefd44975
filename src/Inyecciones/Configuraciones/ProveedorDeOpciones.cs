namespace Dalrazo.Inyecciones.Configuraciones;

/// <summary>
/// Guarda como mucho un objeto de opciones por tipo.
/// </summary>
/// <typeparam name="TOpciones">Tipo base de las opciones que se guardan.</typeparam>
public abstract class ProveedorDeOpciones<TOpciones> where TOpciones : class
{
    private readonly Dictionary<Type, TOpciones> opciones = [];

    /// <summary>
    /// Retorna las opciones guardadas del tipo indicado, o null si no hay ninguna.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public T? Dame<T>() where T : class, TOpciones
    {
        return opciones.TryGetValue(typeof(T), out var v_opciones) ? (T)v_opciones : null;
    }

    /// <summary>
    /// Guarda las opciones, sustituyendo las que hubiera del mismo tipo.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="p_opciones"></param>
    public void Asigna<T>(T p_opciones) where T : class, TOpciones
    {
        opciones[typeof(T)] = p_opciones;
    }
}
