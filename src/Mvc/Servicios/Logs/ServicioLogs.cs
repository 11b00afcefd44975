using Microsoft.Extensions.Logging;

namespace Dalrazo.Mvc.Servicios.Logs;

/// <summary>
/// Servicio de logs que escribe a través de <see cref="ILogger"/>.
/// </summary>
public class ServicioLogs(ILogger<ServicioLogs> p_logger) : IServicioLogs
{
    /// <inheritdoc/>
    public void Informa(string p_plantilla, params object?[] p_argumentos)
    {
        p_logger.LogInformation(p_plantilla, p_argumentos);
    }
}
