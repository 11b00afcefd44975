/*
 * Makes an HTTP batch endpoint available: at registration it binds the batch path, documents the
 * endpoint in Swagger and stores the path as options, and at pipeline time UsaLotes reads that
 * path back and installs the batch middleware. ConfiguraLotes therefore has to run before
 * UsaLotes. The event handler copies the outer request's Authorization header and API versioning
 * feature into each sub-request. It also gives each sub-request its own service scope, which is
 * disposed once that sub-request has run.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Asp.Versioning;
using HttpBatchHandler;
using HttpBatchHandler.Events;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Primitives;
using Microsoft.Net.Http.Headers;
using Dalrazo.Api.Filtros;

namespace Dalrazo.Configuraciones
{
    public static class ConfiguracionesLotes
    {
        /// <summary>
        /// By default the "lotes" section is bound; a null key binds the configuration root. The
        /// callback runs after binding, so its values win.
        /// </summary>
        public static IHostApplicationBuilder ConfiguraLotes(
            this IHostApplicationBuilder p_builder,
            Action<OpcionesDeLotes>? p_setupAction = null,
            string? p_configKey = "lotes"
        )
        {
            var opciones = new OpcionesDeLotes();

            if (p_configKey != null)
            {
                p_builder.Configuration.Bind(p_configKey, opciones);
            }
            else
            {
                p_builder.Configuration.Bind(opciones);
            }

            if (p_setupAction != null)
            {
                p_setupAction(opciones);
            }

            return p_builder.ConfiguraLotes(opciones);
        }

        private static IHostApplicationBuilder ConfiguraLotes(
            this IHostApplicationBuilder p_builder,
            OpcionesDeLotes p_opciones
        )
        {
            // The document filter receives the same path the middleware matches, so the documented
            // endpoint and the handled one agree.
            p_builder.Services.Configure<Swashbuckle.AspNetCore.SwaggerGen.SwaggerGenOptions>(
                options =>
                {
                    options.AddDocumentFilterInstance(
                        new FiltroDeOperacionBatch(p_opciones.Ruta)
                    );
                }
            );

            // Stores the path where UsaLotes can resolve it: a configured lotes:Ruta of
            // "/api/lotes" becomes the middleware's Match value.
            p_builder.Services.Configure<OpcionesDeLotes>(o =>
            {
                o.Ruta = p_opciones.Ruta;
            });

            return p_builder;
        }

        public static IApplicationBuilder UsaLotes(this IApplicationBuilder app)
        {
            // The scope serves only to resolve the options and ends when the method returns.
            using var scope = app.ApplicationServices.CreateScope();

            var opciones = scope
                .ServiceProvider.GetRequiredService<IOptions<OpcionesDeLotes>>()
                .Value;

            app.UseBatchMiddleware(p_opciones =>
            {
                p_opciones.Match = opciones.Ruta;

                // A new handler instance is created for each UsaLotes call.
                p_opciones.Events = new Eventos();
            });

            return app;
        }

        public class OpcionesDeLotes
        {
            /// <summary>
            /// Used when neither configuration nor the callback sets a path.
            /// </summary>
            public string Ruta { get; set; } = "/batch";
        }

        private class Eventos : BatchMiddlewareEvents
        {
            /// <summary>
            /// Captures the outer request's Authorization header and API versioning feature once so
            /// every sub-request can reuse them. The versioning feature is created when the outer
            /// request does not hold it yet.
            /// </summary>
            public override Task BatchStartAsync(
                BatchStartContext p_contexto,
                CancellationToken p_tokenDeCancelacion = default
            )
            {
                // The return value is ignored; without the header, AuthorizationHeader holds an
                // empty StringValues, which is still stored.
                p_contexto.Request.Headers.TryGetValue(
                    HeaderNames.Authorization,
                    out StringValues AuthorizationHeader
                );

                var apiVersioningFeature =
                    p_contexto.Request.HttpContext.ApiVersioningFeature;

                // State is set only when the outer request has a versioning feature; otherwise
                // sub-requests receive neither the header nor the feature.
                if (apiVersioningFeature is not null)
                {
                    var estado = new EstadoDeSolicitud(
                        AuthorizationHeader,
                        apiVersioningFeature
                    );

                    p_contexto.State = estado;
                }

                return base.BatchStartAsync(p_contexto, p_tokenDeCancelacion);
            }

            public override Task BatchRequestPreparationAsync(
                BatchRequestPreparationContext p_contexto,
                CancellationToken p_tokenDeCancelacion = default
            )
            {
                if (p_contexto.State is EstadoDeSolicitud estado)
                {
                    // TryAdd keeps an Authorization header a sub-request already carries and adds
                    // the outer one only when it has none.
                    p_contexto.RequestFeature.Headers.TryAdd(
                        HeaderNames.Authorization,
                        estado.AuthorizationHeader
                    );

                    // Every sub-request shares the outer request's versioning feature instance.
                    p_contexto.Features.Set(estado.ApiVersioningFeature);
                }

                return base.BatchRequestPreparationAsync(p_contexto, p_tokenDeCancelacion);
            }

            public override Task BatchRequestExecutingAsync(
                BatchRequestExecutingContext p_contexto,
                CancellationToken p_tokenDeCancelacion = default
            )
            {
                // A new RequestServicesFeature built on the scope factory replaces the request's
                // service provider feature, so scoped services resolved during this sub-request
                // come from a scope of its own.
                var scopeFactory =
                    p_contexto.Request.HttpContext.RequestServices.GetService<IServiceScopeFactory>();

                var servicesFeature = new RequestServicesFeature(
                    p_contexto.Request.HttpContext,
                    scopeFactory
                );

                p_contexto.Request.HttpContext.Features.Set<IServiceProvidersFeature>(
                    servicesFeature
                );

                return base.BatchRequestExecutingAsync(p_contexto, p_tokenDeCancelacion);
            }

            public override Task BatchRequestExecutedAsync(
                BatchRequestExecutedContext p_contexto,
                CancellationToken p_tokenDeCancelacion = default
            )
            {
                // Only a RequestServicesFeature is disposed; disposing it ends the scope created
                // before execution, along with the scoped services in it.
                if (
                    p_contexto.Request.HttpContext.Features.Get<IServiceProvidersFeature>()
                    is RequestServicesFeature servicesFeature
                )
                {
                    servicesFeature.Dispose();
                }

                return base.BatchRequestExecutedAsync(p_contexto, p_tokenDeCancelacion);
            }
        }

        /// <summary>
        /// Per-batch state, built once at batch start and read for each sub-request during
        /// preparation.
        /// </summary>
        private record EstadoDeSolicitud(
            StringValues AuthorizationHeader,
            IApiVersioningFeature ApiVersioningFeature
        );
    }
}
