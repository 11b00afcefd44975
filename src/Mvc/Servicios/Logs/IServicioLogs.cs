namespace Dalrazo.Mvc.Servicios.Logs;

/// <summary>
/// Servicio de logs del api.
/// </summary>
public interface IServicioLogs
{
    /// <summary>
    /// Escribe un mensaje informativo con la plantilla y los argumentos indicados.
    /// </summary>
    /// <param name="p_plantilla">Plantilla del mensaje, con los argumentos entre llaves.</param>
    /// <param name="p_argumentos">Argumentos de la plantilla.</param>
    void Informa(string p_plantilla, params object?[] p_argumentos);
}
