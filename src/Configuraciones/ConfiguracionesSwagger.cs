/*
 * Registers OpenAPI generation and the Swagger UI for every API version known at registration
 * time, with settings bound from configuration and then adjusted in code. One route template is
 * shared by the served documents and the UI endpoints. Each served document's server list is
 * rewritten per request from the caller's forwarded URL. The public method binds and adjusts the
 * options before calling the private one, which does the registration. ConfiguraMiddlewaresSwagger
 * then adds the middleware to the pipeline.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.HttpOverrides;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;
using Microsoft.OpenApi;
using Dalrazo.Api.Filtros;
using Dalrazo.Api.Utilidades;
using Swashbuckle.AspNetCore.SwaggerGen;
using System;
using System.Collections.Generic;
using System.IO;

namespace Dalrazo.Configuraciones;
public static class ConfiguracionesSwagger
{
    /// <summary>
    /// Settings bound from the configuration section; any key missing from configuration keeps the
    /// default shown here.
    /// </summary>
    public class OpcionesSwagger
    {
        public string Titulo { get; set; } = "Dalrazo";
        public string Descripcion { get; set; } = "Api Dalrazo";
        public string Prefijo { get; set; } = "";

        public string NombreYaml { get; set; } = "api.yaml";

        /// <summary>
        /// These paths are relative, so they resolve against the process's current directory.
        /// </summary>
        public string RutaXmlsDocumentacion { get; set; } = "AppData/Documentacion";
        public string RutaArchivoDescripcion { get; set; } = "AppData/Documentacion/Descripcion.md";
        

        public string Css { get; set; } = "css/spyswaui.min.css";
        public string Script { get; set; } = "js/spyswaui.js";
    }

    public static IHostApplicationBuilder ConfiguraSwagger(this IHostApplicationBuilder p_builder, Action<OpcionesSwagger>? p_setupAction = null, string? p_configKey = "Swagger")
    {
        var v_opciones = new OpcionesSwagger();
        if (p_configKey != null)
        {
            // With a null key the options bind to the configuration root instead of a named
            // section.
            p_builder.Configuration.Bind(p_configKey, v_opciones);
        }
        else
        {
            p_builder.Configuration.Bind(v_opciones);
        }

        // The setup action runs after binding, so values set in code override configuration.
        p_setupAction?.Invoke(v_opciones);

        return ConfiguraSwagger(p_builder, v_opciones);
    }
    private static IHostApplicationBuilder ConfiguraSwagger(this IHostApplicationBuilder p_builder, OpcionesSwagger p_opciones)
    {
        // The version descriptions are read here, when services are registered, so versioning must
        // already be registered; only versions known at this point get a document and a UI
        // endpoint. The container built to read them is disposed when this method returns.
        using var v_serviceProvider = p_builder.Services.BuildServiceProvider();
        var v_apiVersionDescriptions = v_serviceProvider.GetRequiredService<Asp.Versioning.ApiExplorer.IApiVersionDescriptionProvider>().ApiVersionDescriptions;
        p_builder.Services.AddSwaggerGen(
            options =>
            {
                options.EnableAnnotations();
                options.UseOneOfForPolymorphism();
                options.UseAllOfForInheritance();
                options.UseInlineDefinitionsForEnums();

                options.SupportNonNullableReferenceTypes();
                options.NonNullableReferenceTypesAsRequired();

                string v_descripcion = p_opciones.Descripcion;

                // If the markdown file exists, its whole text replaces Descripcion as the
                // description of every version's document.
                if(File.Exists(p_opciones.RutaArchivoDescripcion))
                {
                    v_descripcion = File.ReadAllText(p_opciones.RutaArchivoDescripcion);
                }

                foreach (var description in v_apiVersionDescriptions)
                {
                    // Document names come from the versioning explorer's group names, such as
                    // "v1".
                    options.SwaggerDoc(description.GroupName, new OpenApiInfo
                    {
                        Title = p_opciones.Titulo,
                        Description = v_descripcion,
                        Version = description.GroupName,
                    });
                }

                if (Directory.Exists(p_opciones.RutaXmlsDocumentacion))
                {
                    // Every XML documentation file in the folder is loaded, including controller
                    // summaries; a missing folder is skipped without error.
                    var v_xmls = Directory.GetFiles(p_opciones.RutaXmlsDocumentacion, "*.xml");

                    foreach (var xml in v_xmls)
                    {
                        options.IncludeXmlComments(xml, includeControllerXmlComments: true);
                    }
                }

                // Defines an HTTP bearer scheme for JWTs under the name "Bearer".
                var v_securityScheme = new OpenApiSecurityScheme()
                {
                    Scheme = "bearer",
                    BearerFormat = "JWT",
                    Name = "Authorization",
                    In = ParameterLocation.Header,
                    Type = SecuritySchemeType.Http,
                    Description = "Introduzca su token de autorización."
                };

                options.AddSecurityDefinition("Bearer", v_securityScheme);

                options.IgnoreObsoleteActions();
                options.IgnoreObsoleteProperties();

                options.OperationFilter<FiltroDeOperacionVerificaAutorizacion>();
                // DocIDbConnectionFilter adds the "ssid" header and a 401 response to actions that
                // take an IDbConnection, and removes that parameter's expanded fields from the
                // document.
                options.OperationFilter<DocIDbConnectionFilter>();
            }
        );

        // Spaces become underscores and the name is lowercased. For example, NombreYaml "Mi
        // Api.yaml" gives "openapi/{documentName}/mi_api.yaml".
        string v_plantilla = $"openapi/{{documentName}}/{p_opciones.NombreYaml.Replace(" ", "_").ToLower()}";

        p_builder.Services.Configure<Swashbuckle.AspNetCore.Swagger.SwaggerOptions>(
            options =>
            {
                options.RouteTemplate = v_plantilla;
                // For each request, the document's server list is replaced with the URL the caller
                // used, so requests sent from the UI target the proxy's public address.
                options.PreSerializeFilters.Add((p_documento, p_peticionHttp) =>
                {
                    p_documento.Servers = new List<OpenApiServer>()
                    {
                        new OpenApiServer() { Url = p_peticionHttp.DameUrlBaseOrigen() },
                    };
                });
            }
        );
        p_builder.Services.Configure<Swashbuckle.AspNetCore.SwaggerUI.SwaggerUIOptions>(
            options =>
            {
                options.DocumentTitle = p_opciones.Titulo;
                // With the default empty prefix the UI is served at the site root and no "../" is
                // added to endpoint paths. A prefix of "docs/ui" adds "../../".
                options.RoutePrefix = p_opciones.Prefijo;
                options.DisplayRequestDuration();
                options.EnableDeepLinking();
                options.EnableFilter();
                options.ShowCommonExtensions();
                options.EnableValidator("https://online.swagger.io/validator");

                // An empty value skips injecting the file.
                if (!String.IsNullOrEmpty(p_opciones.Css))
                {
                    options.InjectStylesheet(p_opciones.Css);
                }
                if (!String.IsNullOrEmpty(p_opciones.Script))
                {
                    options.InjectJavascript(p_opciones.Script);
                }

                foreach (var description in v_apiVersionDescriptions)
                {
                    // The endpoint URL comes from the same template as the route, so the document
                    // and the UI stay in step; it is relative to the UI's page, so one "../" for
                    // each segment of Prefijo leads back to the root. The label is upper case, for
                    // example "V1".
                    options.SwaggerEndpoint(string.Concat(Enumerable.Repeat("../", p_opciones.Prefijo.Split('/', StringSplitOptions.RemoveEmptyEntries).Length)) + v_plantilla.Replace("{documentName}", description.GroupName), description.GroupName.ToUpperInvariant());
                }
            }
        );
        p_builder.Services.AddHttpContextAccessor();
        p_builder.Services.Configure<ForwardedHeadersOptions>(options =>
        {
            // Options for ASP.NET Core's forwarded-headers middleware are set to accept every
            // forwarded header kind.
            options.ForwardedHeaders = ForwardedHeaders.All;
        });

        return p_builder;
    }

    public static IApplicationBuilder ConfiguraMiddlewaresSwagger(this IApplicationBuilder p_app)
    {
        // The document route follows RouteTemplate and the UI follows RoutePrefix, both set during
        // registration.
        p_app.UseSwagger();
        p_app.UseSwaggerUI();
        return p_app;
    }
}
