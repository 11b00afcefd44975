// Stand-in for the HttpBatchHandler NuGet package, which no registry here serves: only the members
// that Dalrazo calls, written from those callers.
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;

namespace HttpBatchHandler.Events;

/// <summary>
/// Hooks around a batch. The State set at the start reaches every later context of that batch.
/// </summary>
public class BatchMiddlewareEvents
{
    /// <summary>Runs once, before the first sub-request is read.</summary>
    public virtual Task BatchStartAsync(BatchStartContext context, CancellationToken cancellationToken = default) => Task.CompletedTask;

    /// <summary>Runs for each sub-request once its features are built, before its HttpContext exists.</summary>
    public virtual Task BatchRequestPreparationAsync(BatchRequestPreparationContext context, CancellationToken cancellationToken = default) => Task.CompletedTask;

    /// <summary>Runs for each sub-request right before it enters the rest of the pipeline.</summary>
    public virtual Task BatchRequestExecutingAsync(BatchRequestExecutingContext context, CancellationToken cancellationToken = default) => Task.CompletedTask;

    /// <summary>Runs for each sub-request once the rest of the pipeline has answered it.</summary>
    public virtual Task BatchRequestExecutedAsync(BatchRequestExecutedContext context, CancellationToken cancellationToken = default) => Task.CompletedTask;
}

public class BatchStartContext
{
    /// <summary>The outer batch request.</summary>
    public required HttpRequest Request { get; init; }

    public object? State { get; set; }
}

public class BatchRequestPreparationContext
{
    public object? State { get; init; }

    public required IHttpRequestFeature RequestFeature { get; init; }

    /// <summary>The features the sub-request's HttpContext is made from.</summary>
    public required IFeatureCollection Features { get; init; }
}

public class BatchRequestExecutingContext
{
    /// <summary>The sub-request.</summary>
    public required HttpRequest Request { get; init; }

    public object? State { get; init; }
}

public class BatchRequestExecutedContext
{
    /// <summary>The sub-request.</summary>
    public required HttpRequest Request { get; init; }

    public object? State { get; init; }
}
