/*
 * Builds the base URL a client used to reach the API. The first value of each X-Forwarded-* header
 * is preferred over the request's own host, scheme, port and path base, so that URLs stay correct
 * behind a proxy.
 */
using Microsoft.AspNetCore.Http;
using System;
using System.Linq;

namespace Dalrazo.Api.Utilidades;

public static class PeticionExtensiones
{
    /// <summary>
    /// Obtiene la url completa + path formada por los headers de reenvio si estan disponibles.
    /// Si no estan disponibles usa la pasada por la url de la peticion.
    /// </summary>
    /// <param name="req">Peticion Http</param>
    /// <returns>url completa de la api</returns>
    public static string DameUrlBaseOrigen(this HttpRequest req)
    {
        var v_path = req.PathBase.ToString();
        // Host may carry a port, as in "api:8080", so only the part before the first colon is kept
        // as the host name.
        var v_host = req.Host.ToString().Split(":")[0];
        var v_scheme = req.Scheme;
        // When Host has no explicit port, the port falls back to the scheme's default: 443 for
        // "https", 80 for anything else.
        var v_puerto = req.Host.ToString().Contains(":") ? req.Host.ToString().Split(":")[1] : v_scheme == "https" ? "443" : "80";
        bool v_tieneHeaders = false;

        if (req.Headers.ContainsKey("X-Forwarded-Host"))
        {
            // A forwarded header may hold a comma-separated list when several proxies append to
            // it, and only the first entry is used.
            v_host = req.Headers["X-Forwarded-Host"].First().Split(',')[0];
            v_tieneHeaders = true;
        }
        if (req.Headers.ContainsKey("X-Forwarded-Proto"))
        {
            v_scheme = req.Headers["X-Forwarded-Proto"].First().Split(',')[0];
            v_tieneHeaders = true;
        }

        if (req.Headers.ContainsKey("X-Forwarded-Prefix"))
        {
            v_path = req.Headers["X-Forwarded-Prefix"].First().Split(',')[0];
            if (!string.IsNullOrEmpty(v_path) && !v_path.StartsWith("/"))
            {
                v_path = "/" + v_path;
            }
            v_tieneHeaders = true;
        }
        else if (v_tieneHeaders)
        {
            // Once a proxy has sent a host or scheme, the local path base no longer applies, so
            // without a prefix header the path becomes empty.
            v_path = "";
        }

        if (req.Headers.ContainsKey("X-Forwarded-Port"))
        {
            v_puerto = req.Headers["X-Forwarded-Port"].First().Split(',')[0];
        }
        else if (v_tieneHeaders)
        {
            v_puerto = v_scheme == "https" ? "443" : "80";
        }

        // The port is left out of the URL when it is the default for its scheme; any other port,
        // or any other scheme, writes the port after the host.
        if (("http".Equals(v_scheme, StringComparison.InvariantCultureIgnoreCase) && v_puerto == "80") ||
            ("https".Equals(v_scheme, StringComparison.InvariantCultureIgnoreCase) && v_puerto == "443"))
        {
            return $"{v_scheme}://{v_host}{v_path}";
        }
        else
        {
            return $"{v_scheme}://{v_host}:{v_puerto}{v_path}";
        }
    }
}
