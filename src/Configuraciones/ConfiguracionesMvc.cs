using System;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Dalrazo.Mvc.Servicios.Logs;

namespace Dalrazo.Configuraciones
{
    /// <summary>
    /// Middleware steps of the API pipeline that ConfiguracionesGenerales.ConfiguraMiddlewaresApi
    /// adds, and the options they read.
    /// </summary>
    public static class ConfiguracionesMvc
    {
        /// <summary>
        /// When PermitirHttp is true, the pipeline adds neither HSTS nor the HTTPS redirect.
        /// </summary>
        public class OpcionesRedireccionHttps
        {
            public bool PermitirHttp { get; set; }
        }

        /// <summary>
        /// Writes one log line a request, once it has been answered, with its method, path,
        /// matched endpoint (if any) and status code.
        /// </summary>
        public static WebApplication UsaLoggingDeEndpoints(this WebApplication p_app)
        {
            var v_logs = p_app.Services.GetRequiredService<IServicioLogs>();

            p_app.Use(async (p_contexto, p_siguiente) =>
            {
                await p_siguiente(p_contexto);

                v_logs.Informa(
                    "{Metodo} {Ruta} ({Endpoint}): {Estado}",
                    p_contexto.Request.Method,
                    p_contexto.Request.Path.Value,
                    p_contexto.GetEndpoint()?.DisplayName,
                    p_contexto.Response.StatusCode
                );
            });

            return p_app;
        }

        /// <summary>
        /// An exception thrown further down the pipeline is logged and answered with status 500 and
        /// a ProblemDetails body whose detail is the exception's message.
        /// </summary>
        public static WebApplication UsaExcepcionesControladas(this WebApplication p_app)
        {
            p_app.Use(async (p_contexto, p_siguiente) =>
            {
                try
                {
                    await p_siguiente(p_contexto);
                }
                // A response already sent can no longer be replaced, so the exception goes on.
                catch (Exception v_excepcion) when (!p_contexto.Response.HasStarted)
                {
                    p_app.Logger.LogError(v_excepcion, "{Metodo} {Ruta}", p_contexto.Request.Method, p_contexto.Request.Path.Value);

                    p_contexto.Response.Clear();

                    await Results
                        .Problem(detail: v_excepcion.Message, statusCode: StatusCodes.Status500InternalServerError)
                        .ExecuteAsync(p_contexto);
                }
            });

            return p_app;
        }

        /// <summary>
        /// Maps the API's controllers by their attribute routes.
        /// </summary>
        public static WebApplication UsaEnrutadoAMedida(this WebApplication p_app)
        {
            p_app.MapControllers();

            return p_app;
        }

        /// <summary>
        /// Sets the request's culture from the request (Accept-Language among others), es-ES by
        /// default and es-ES or en-GB otherwise, and writes it to the Content-Language header.
        /// </summary>
        public static WebApplication UsaLocalizacionDeIdiomas(this WebApplication p_app)
        {
            string[] v_culturas = ["es-ES", "en-GB"];

            p_app.UseRequestLocalization(p_opciones =>
            {
                p_opciones.SetDefaultCulture(v_culturas[0])
                    .AddSupportedCultures(v_culturas)
                    .AddSupportedUICultures(v_culturas);

                p_opciones.ApplyCurrentCultureToResponseHeaders = true;
            });

            return p_app;
        }

        /// <summary>
        /// Runs after routing and fully decodes the route values, so "A%2FB", which routing leaves
        /// encoded, reaches the action as "A/B".
        /// </summary>
        public static WebApplication UsaDecodingCompleto(this WebApplication p_app)
        {
            p_app.Use((p_contexto, p_siguiente) =>
            {
                foreach (var (v_clave, v_valor) in p_contexto.Request.RouteValues.ToList())
                {
                    if (v_valor is string v_texto)
                    {
                        p_contexto.Request.RouteValues[v_clave] = Uri.UnescapeDataString(v_texto);
                    }
                }

                return p_siguiente(p_contexto);
            });

            return p_app;
        }
    }
}
