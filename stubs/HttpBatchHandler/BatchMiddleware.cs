// Stand-in for the HttpBatchHandler NuGet package, which no registry here serves: only the members
// that Dalrazo calls, written from those callers.
using System.Text;
using HttpBatchHandler.Events;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Net.Http.Headers;

namespace HttpBatchHandler;

public static class BatchMiddlewareExtensions
{
    /// <summary>
    /// A POST to Match with a multipart/mixed body runs each part, a whole HTTP request, through
    /// the rest of the pipeline and answers them all in one multipart/batch response.
    /// </summary>
    public static IApplicationBuilder UseBatchMiddleware(this IApplicationBuilder app, Action<BatchMiddlewareOptions> configure)
    {
        var options = new BatchMiddlewareOptions();
        configure(options);
        return app.Use(next => new BatchMiddleware(next, options).InvokeAsync);
    }
}

internal sealed class BatchMiddleware(RequestDelegate next, BatchMiddlewareOptions options)
{
    public async Task InvokeAsync(HttpContext context)
    {
        if (!HttpMethods.IsPost(context.Request.Method) || !context.Request.Path.Equals(options.Match))
        {
            await next(context);
            return;
        }

        MediaTypeHeaderValue.TryParse(context.Request.ContentType, out var contentType);
        var requestBoundary = HeaderUtilities.RemoveQuotes(contentType?.Boundary ?? default);
        if (contentType?.MediaType.Equals("multipart/mixed", StringComparison.OrdinalIgnoreCase) != true
            || requestBoundary.Length == 0)
        {
            context.Response.StatusCode = StatusCodes.Status400BadRequest;
            return;
        }

        var cancel = context.RequestAborted;
        var start = new BatchStartContext { Request = context.Request };
        await options.Events.BatchStartAsync(start, cancel);

        var reader = new MultipartReader(requestBoundary.Value!, context.Request.Body);
        var boundary = "batch_" + Guid.NewGuid();
        context.Response.StatusCode = StatusCodes.Status200OK;
        context.Response.ContentType = $"multipart/batch; boundary={boundary}";

        while (await reader.ReadNextSectionAsync(cancel) is { } section)
        {
            var requestFeature = await ReadRequestAsync(section.Body, context.Request, cancel);
            var responseFeature = new BatchResponseFeature();
            var responseBody = new MemoryStream();
            var features = new FeatureCollection();
            features.Set<IHttpRequestFeature>(requestFeature);
            features.Set<IHttpResponseFeature>(responseFeature);
            features.Set<IHttpResponseBodyFeature>(new StreamResponseBodyFeature(responseBody));
            features.Set<IServiceProvidersFeature>(new ServiceProvidersFeature { RequestServices = context.RequestServices });
            features.Set(context.Features.Get<IHttpConnectionFeature>());

            await options.Events.BatchRequestPreparationAsync(
                new BatchRequestPreparationContext { State = start.State, RequestFeature = requestFeature, Features = features }, cancel);
            var subContext = new DefaultHttpContext(features);
            await options.Events.BatchRequestExecutingAsync(
                new BatchRequestExecutingContext { Request = subContext.Request, State = start.State }, cancel);
            await next(subContext);
            await BatchResponseFeature.RunAsync(responseFeature.Starting);

            var head = new StringBuilder()
                .Append($"--{boundary}\r\nContent-Type: application/http; msgtype=response\r\n\r\n")
                .Append($"{requestFeature.Protocol} {responseFeature.StatusCode} {ReasonPhrases.GetReasonPhrase(responseFeature.StatusCode)}\r\n");
            foreach (var header in responseFeature.Headers)
            {
                head.Append($"{header.Key}: {header.Value}\r\n");
            }
            await context.Response.Body.WriteAsync(Encoding.UTF8.GetBytes(head.Append("\r\n").ToString()), cancel);
            await context.Response.Body.WriteAsync(responseBody.ToArray(), cancel);
            await context.Response.Body.WriteAsync("\r\n"u8.ToArray(), cancel);

            await BatchResponseFeature.RunAsync(responseFeature.Completed);
            await options.Events.BatchRequestExecutedAsync(
                new BatchRequestExecutedContext { Request = subContext.Request, State = start.State }, cancel);
        }

        await context.Response.WriteAsync($"--{boundary}--\r\n", cancel);
    }

    /// <summary>
    /// Reads one part: the request line, the headers up to a blank line, and the body after it.
    /// </summary>
    private static async Task<HttpRequestFeature> ReadRequestAsync(Stream part, HttpRequest outer, CancellationToken cancel)
    {
        var requestLine = (await ReadLineAsync(part, cancel)).Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var headers = new HeaderDictionary();
        for (var line = await ReadLineAsync(part, cancel); line.Length > 0; line = await ReadLineAsync(part, cancel))
        {
            var colon = line.IndexOf(':');
            headers.Append(line[..colon].Trim(), line[(colon + 1)..].Trim());
        }
        headers.TryAdd(HeaderNames.Host, outer.Headers.Host);

        var body = new MemoryStream();
        await part.CopyToAsync(body, cancel);
        body.SetLength(Math.Min(headers.ContentLength ?? body.Length, body.Length));
        body.Position = 0;

        var target = requestLine[1];
        var query = target.IndexOf('?');
        return new HttpRequestFeature
        {
            Method = requestLine[0],
            Protocol = requestLine.Length > 2 ? requestLine[2] : "HTTP/1.1",
            Scheme = outer.Scheme,
            PathBase = outer.PathBase,
            Path = PathString.FromUriComponent(query < 0 ? target : target[..query]).Value!,
            QueryString = query < 0 ? "" : target[query..],
            RawTarget = target,
            Headers = headers,
            Body = body,
        };
    }

    private static async Task<string> ReadLineAsync(Stream stream, CancellationToken cancel)
    {
        var bytes = new List<byte>();
        var one = new byte[1];
        while (await stream.ReadAsync(one, cancel) == 1 && one[0] != '\n')
        {
            bytes.Add(one[0]);
        }
        return Encoding.UTF8.GetString(bytes.ToArray()).TrimEnd('\r');
    }
}

/// <summary>
/// A sub-request's response, whose OnStarting and OnCompleted callbacks run once it has been answered.
/// </summary>
internal sealed class BatchResponseFeature : HttpResponseFeature
{
    public List<(Func<object, Task> Callback, object State)> Starting { get; } = [];

    public List<(Func<object, Task> Callback, object State)> Completed { get; } = [];

    public override void OnStarting(Func<object, Task> callback, object state) => Starting.Add((callback, state));

    public override void OnCompleted(Func<object, Task> callback, object state) => Completed.Add((callback, state));

    /// <summary>Runs the callbacks last registered first, as a server does.</summary>
    public static async Task RunAsync(List<(Func<object, Task> Callback, object State)> callbacks)
    {
        for (var i = callbacks.Count - 1; i >= 0; i--)
        {
            await callbacks[i].Callback(callbacks[i].State);
        }
    }
}
