/*
 * Registers the shared services for a web API host and then builds its request pipeline in a fixed
 * order, with each middleware stage switched on unless a flag turns it off. Options come from
 * configuration first and from an optional code callback second. The PermitirHttp setting links
 * the two steps: it is bound at registration, stored as redirect options, and read back when the
 * pipeline is built to decide whether HTTPS redirection and HSTS are installed. Batch handling
 * relies on ConfiguracionesLotes having registered its options, and three optional callbacks let
 * callers add middleware before routing, authentication and authorization.
 */
using System;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.HttpOverrides;
using Microsoft.Extensions.Options;
using Dalrazo.Mvc.Servicios;
using Dalrazo.Mvc.Servicios.Logs;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Dalrazo.Configuraciones
{
    public static class ConfiguracionesGenerales
    {
        /// <summary>
        /// With a key, only that configuration section is bound; with null, the configuration root
        /// is bound.
        /// </summary>
        public static IHostApplicationBuilder ConfiguraServiciosGenerales(
            this IHostApplicationBuilder p_builder,
            Action<OpcionesAplicacion>? p_setupAction = null,
            string? p_configKey = null
        )
        {
            var opciones = new OpcionesAplicacion();

            if (p_configKey != null)
            {
                p_builder.Configuration.Bind(p_configKey, opciones);
            }
            else
            {
                p_builder.Configuration.Bind(opciones);
            }

            // The callback runs after binding, so it overrides configuration: a bound PermitirHttp
            // of true set to false by the callback ends up false.
            if (p_setupAction != null)
            {
                p_setupAction(opciones);
            }

            return p_builder.ConfiguraServiciosGenerales(opciones);
        }

        private static IHostApplicationBuilder ConfiguraServiciosGenerales(
            this IHostApplicationBuilder p_builder,
            OpcionesAplicacion p_opciones
        )
        {
            p_builder.Services.AddControllers();

            p_builder.Services.AddEndpointsApiExplorer();

            p_builder.Services.AddHttpContextAccessor();

            // Makes the current HttpContext injectable as a scoped service; resolved outside a
            // request it yields null, because the null-forgiving operator does no check.
            p_builder.Services.AddScoped(services =>
                services.GetRequiredService<IHttpContextAccessor>().HttpContext!
            );

            p_builder.Services.AddSingleton<IServicioLogs, ServicioLogs>();

            p_builder.Services.Configure<ForwardedHeadersOptions>(options =>
            {
                // Turns on every forwarded header kind the enum defines; these options are read
                // back when UseForwardedHeaders is added to the pipeline.
                options.ForwardedHeaders = ForwardedHeaders.All;
            });

            // Hands PermitirHttp to the options that ConfiguraMiddlewaresApi reads when deciding
            // on HTTPS redirection.
            p_builder.Services.Configure<ConfiguracionesMvc.OpcionesRedireccionHttps>(o =>
            {
                o.PermitirHttp = p_opciones.PermitirHttp;
            });

            p_builder.Services.AddCors();

            p_builder.Services.AddResponseCaching();

            p_builder.Services.AddHostedService<ServicioProcesosDeArranqueEncolados>();

            return p_builder;
        }

        public class OpcionesAplicacion
        {
            public bool PermitirHttp { get; set; }
        }

        /// <summary>
        /// The calls below register middleware in the order written, and request handling follows
        /// that order, so moving a block changes which stages see a request first.
        /// </summary>
        public static WebApplication ConfiguraMiddlewaresApi(
            this WebApplication p_app,
            Action<OpcionesMiddlewares>? opcionesSetup = null
        )
        {
            // The scope is used only to resolve the forwarded-header options and is disposed when
            // the method returns.
            using var scope = p_app.Services.CreateScope();

            var opciones = new OpcionesMiddlewares();

            if (opcionesSetup != null)
            {
                opcionesSetup(opciones);
            }

            if (!opciones.DeshabilitarLotes)
            {
                // Reads the batch path registered by ConfiguraLotes, and is added first, ahead of
                // logging and exception handling.
                ConfiguracionesLotes.UsaLotes(p_app);
            }

            if (!opciones.DeshabilitarLogDeEndpoints)
            {
                p_app.UsaLoggingDeEndpoints();
            }

            if (!opciones.DeshabilitarControlExcepciones)
            {
                p_app.UsaExcepcionesControladas();
            }

            if (!opciones.DeshabilitarCabecerasForwarded)
            {
                p_app.UseForwardedHeaders(
                    scope.ServiceProvider
                        .GetRequiredService<IOptions<ForwardedHeadersOptions>>()
                        .Value
                );
            }

            if (!opciones.DeshabilitarRedireccionHttps)
            {
                var opcionesHttps = p_app.Services
                    .GetRequiredService<IOptions<ConfiguracionesMvc.OpcionesRedireccionHttps>>()
                    .Value;

                // Redirection and HSTS are skipped together when HTTP is allowed. DeshabilitarHsts
                // matters only when redirection is active: with PermitirHttp false and
                // DeshabilitarHsts true, requests are redirected but no HSTS header is added.
                if (!opcionesHttps.PermitirHttp)
                {
                    if (!opciones.DeshabilitarHsts)
                    {
                        p_app.UseHsts();
                    }

                    p_app.UseHttpsRedirection();
                }
            }

            if (!opciones.DeshabilitarFicherosEstatico)
            {
                p_app.UseStaticFiles();
            }

            // Callers can hook in here, after static files and before routing.
            opciones.PrevioARoting?.Invoke(p_app);

            if (!opciones.DeshabilitarRouting)
            {
                p_app.UseRouting();
            }

            // Custom routing and language localization come after UseRouting.
            if (!opciones.DeshabilitarEndpointsAMedida)
            {
                p_app.UsaEnrutadoAMedida();
            }

            if (!opciones.DeshabilitarLocalizacionDeIdiomas)
            {
                p_app.UsaLocalizacionDeIdiomas();
            }

            // CORS sits after routing and before authentication, as ASP.NET Core requires; with no
            // policy name it applies the default policy.
            if (!opciones.DeshabilitarCors)
            {
                p_app.UseCors();
            }

            opciones.PrevioAAutenticacion?.Invoke(p_app);

            if (!opciones.DeshabilitarAutenticacion)
            {
                p_app.UseAuthentication();
            }

            opciones.PrevioAAutorization?.Invoke(p_app);

            if (!opciones.DeshabilitarAutorizacion)
            {
                p_app.UseAuthorization();
            }

            if (!opciones.DeshabilitarCacheDeRespuestas)
            {
                // Response caching is added after authorization.
                p_app.UseResponseCaching();
            }

            if (!opciones.DeshabilitarDecodingCompleto)
            {
                p_app.UsaDecodingCompleto();
            }

            if (!opciones.DeshabilitarSwagger)
            {
                // Adds both the Swagger JSON endpoint and its UI.
                p_app.UseSwagger();
                p_app.UseSwaggerUI();
            }

            return p_app;
        }

        /// <summary>
        /// Every flag defaults to false, so each stage is on unless a caller disables it.
        /// </summary>
        public class OpcionesMiddlewares
        {
            public bool DeshabilitarLotes { get; set; }

            public bool DeshabilitarControlExcepciones { get; set; }

            public bool DeshabilitarLogDeEndpoints { get; set; }

            public bool DeshabilitarHsts { get; set; }

            public bool DeshabilitarRedireccionHttps { get; set; }

            public bool DeshabilitarCabecerasForwarded { get; set; }

            public bool DeshabilitarFicherosEstatico { get; set; }

            public bool DeshabilitarLocalizacionDeIdiomas { get; set; }

            public bool DeshabilitarRouting { get; set; }

            public bool DeshabilitarEndpointsAMedida { get; set; }

            public bool DeshabilitarCors { get; set; }

            public bool DeshabilitarAutenticacion { get; set; }

            public bool DeshabilitarAutorizacion { get; set; }

            public bool DeshabilitarDecodingCompleto { get; set; }

            public bool DeshabilitarCacheDeRespuestas { get; set; }

            public bool DeshabilitarSwagger { get; set; }

            public Action<WebApplication>? PrevioARoting { get; set; }
            public Action<WebApplication>? PrevioAAutenticacion { get; set; }
            public Action<WebApplication>? PrevioAAutorization { get; set; }
        }
    }
}
