// Stand-in for the HttpBatchHandler NuGet package, which no registry here serves: only the members
// that Dalrazo calls, written from those callers.
using HttpBatchHandler.Events;
using Microsoft.AspNetCore.Http;

namespace HttpBatchHandler;

public class BatchMiddlewareOptions
{
    /// <summary>The path whose POST requests are taken as batches.</summary>
    public PathString Match { get; set; } = "/batch";

    public BatchMiddlewareEvents Events { get; set; } = new();
}
