using System.Collections.Concurrent;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Dalrazo.Mvc.Servicios;

/// <summary>
/// Servicio que, una vez arrancado el host, ejecuta en orden los procesos de arranque encolados,
/// cada uno en su propio ámbito de servicios.
/// </summary>
public class ServicioProcesosDeArranqueEncolados(IServiceScopeFactory p_fabricaDeAmbitos) : IHostedLifecycleService
{
    private static readonly ConcurrentQueue<Func<IServiceProvider, Task>> procesos = new();

    /// <summary>
    /// Encola un proceso que se ejecutará una sola vez cuando el host haya arrancado.
    /// </summary>
    /// <param name="p_proceso">Proceso que recibe los servicios de su ámbito.</param>
    public static void Encola(Func<IServiceProvider, Task> p_proceso)
    {
        procesos.Enqueue(p_proceso);
    }

    /// <summary>
    /// Ejecuta los procesos encolados, una vez arrancado el host.
    /// </summary>
    public async Task StartedAsync(CancellationToken p_tokenDeCancelacion)
    {
        while (procesos.TryDequeue(out var v_proceso))
        {
            await using var v_ambito = p_fabricaDeAmbitos.CreateAsyncScope();
            await v_proceso(v_ambito.ServiceProvider);
        }
    }

    public Task StartingAsync(CancellationToken p_tokenDeCancelacion) => Task.CompletedTask;

    public Task StartAsync(CancellationToken p_tokenDeCancelacion) => Task.CompletedTask;

    public Task StoppingAsync(CancellationToken p_tokenDeCancelacion) => Task.CompletedTask;

    public Task StopAsync(CancellationToken p_tokenDeCancelacion) => Task.CompletedTask;

    public Task StoppedAsync(CancellationToken p_tokenDeCancelacion) => Task.CompletedTask;
}
