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
    /// Pasos del pipeline del api que añade ConfiguracionesGenerales.ConfiguraMiddlewaresApi, y las
    /// opciones que leen.
    /// </summary>
    public static class ConfiguracionesMvc
    {
        /// <summary>
        /// Con PermitirHttp a true, el pipeline no añade ni HSTS ni la redirección a HTTPS.
        /// </summary>
        public class OpcionesRedireccionHttps
        {
            public bool PermitirHttp { get; set; }
        }

        /// <summary>
        /// Escribe una línea de log por petición, una vez respondida, con su método, ruta, endpoint
        /// encontrado (si lo hay) y código de estado.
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
        /// Una excepción lanzada más adelante en el pipeline se registra y se responde con estado 500
        /// y un cuerpo ProblemDetails cuyo detalle es el mensaje de la excepción.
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
        /// Enruta los controladores del api por sus rutas de atributo.
        /// </summary>
        public static WebApplication UsaEnrutadoAMedida(this WebApplication p_app)
        {
            p_app.MapControllers();

            return p_app;
        }

        /// <summary>
        /// Asigna la cultura de la petición a partir de la propia petición (Accept-Language, entre
        /// otros): es-ES por defecto, es-ES o en-GB si no, y la escribe en la cabecera Content-Language.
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
        /// Se ejecuta tras el enrutado y decodifica del todo los valores de ruta, de modo que "A%2FB",
        /// que el enrutado deja codificado, llega a la acción como "A/B".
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
