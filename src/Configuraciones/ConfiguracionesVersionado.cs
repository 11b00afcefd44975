/*
 * Registers API versioning, where clients choose a version through the "x-version" request header.
 * The explorer groups actions under names such as "v1", and these group names become the Swagger
 * document names. The options type has no properties yet, so only the setup action is invoked on
 * it.
 */
using Asp.Versioning;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using System;

namespace Dalrazo.Configuraciones;

public static class ConfiguracionesVersionado
{
    /// <summary>
    /// Has no properties, so binding from the "Versionado" section sets nothing.
    /// </summary>
    public class OpcionesVerisonado
    {
    }
    public static IHostApplicationBuilder ConfiguraVersionado(this IHostApplicationBuilder p_builder, Action<OpcionesVerisonado>? p_setupAction = null, string? p_configKey = "Versionado")
    {
        var v_opciones = new OpcionesVerisonado();
        if (p_configKey != null)
        {
            p_builder.Configuration.Bind(p_configKey, v_opciones);
        }
        else
        {
            p_builder.Configuration.Bind(v_opciones);
        }

        p_setupAction?.Invoke(v_opciones);

        return ConfiguraVersionado(p_builder, v_opciones);
    }
    private static IHostApplicationBuilder ConfiguraVersionado(this IHostApplicationBuilder p_builder, OpcionesVerisonado p_opciones)
    {
        p_builder.Services.AddApiVersioning(options =>
        {
            options.DefaultApiVersion = ApiVersion.Default;
            // A request without the header is served by ApiVersion.Default, which is 1.0.
            options.AssumeDefaultVersionWhenUnspecified = true;
            // Responses report the supported and deprecated versions in headers.
            options.ReportApiVersions = true;
            options.ApiVersionReader = new HeaderApiVersionReader("x-version");
        }).AddApiExplorer(options =>
        {
            // "'v'VVV" writes a literal "v" followed by the version, so version 1.0 is grouped as
            // "v1".
            options.GroupNameFormat = "'v'VVV";
        });
        return p_builder;
    }
    
}
