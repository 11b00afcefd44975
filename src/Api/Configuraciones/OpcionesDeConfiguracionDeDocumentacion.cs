/*
 * Sets up Swagger document and Swagger UI endpoints on an application builder, but only when the
 * registered OpcionesDeDocumentacion has Habilitada set. The options class holds at most one
 * configuration object: Usa creates it with optional script and stylesheet URLs, Quita clears it,
 * and Configura runs it, doing nothing when none is held. At configure time the configuration
 * reads the API version provider and OpcionesDeDocumentacion from the application's services, so
 * both must already be registered. Each API version group gets its own document at a route built
 * from the title, and the UI lists one entry per group.
 */
using System;
using System.Collections.Generic;
using Asp.Versioning.ApiExplorer;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Microsoft.OpenApi;
using Dalrazo.Api.Utilidades;
using Dalrazo.Inyecciones.Configuraciones;

namespace Dalrazo.Api.Configuraciones
{
	public class OpcionesDeConfiguracionDeDocumentacion : IOpcionesDeConfiguracion, IOpcionesConfigurablesUnicas<OpcionesDeConfiguracionDeDocumentacion.IConfiguracion>
	{
		private class Configuracion : IConfiguracion
		{
			private readonly string script;

			private readonly string css;

			public Configuracion(string p_script, string p_css)
			{
				script = p_script;
				css = p_css;
			}

			/// <summary>
			/// Services are resolved here rather than in the constructor, so the options only need
			/// to exist once the application is built.
			/// </summary>
			public void Configura(IApplicationBuilder p_aplicacion)
			{
				ConfiguraDocumentacion(p_aplicacion, p_aplicacion.ApplicationServices.GetRequiredService<IApiVersionDescriptionProvider>(), p_aplicacion.ApplicationServices.GetRequiredService<IOptions<OpcionesDeDocumentacion>>().Value);
			}

			private void ConfiguraDocumentacion(IApplicationBuilder app, IApiVersionDescriptionProvider p_proveedorDeVersion, OpcionesDeDocumentacion p_opcionesDeDocumentacion)
			{
				if (!p_opcionesDeDocumentacion.Habilitada)
				{
					return;
				}
				// Spaces are removed and the title is lowercased, e.g. Titulo "Mi Api" gives
				// "doc/{documentName}/miapi.yaml".
				string v_plantilla = "doc/{documentName}/" + p_opcionesDeDocumentacion.Titulo.Replace(" ", "").ToLower() + ".yaml";
				app.UseSwagger(p_opciones =>
				{
					// With RutaUI "api", the template becomes "api/doc/{documentName}/miapi.yaml";
					// with an empty RutaUI, no prefix is added.
					p_opciones.RouteTemplate = (string.IsNullOrEmpty(p_opcionesDeDocumentacion.RutaUI) ? v_plantilla : (p_opcionesDeDocumentacion.RutaUI + "/" + v_plantilla));
					// Runs on each document request and sets Servers to the base URL that
					// DameUrlBaseOrigen builds from that request, so calls made from the UI go to
					// the host that served the document.
					p_opciones.PreSerializeFilters.Add((p_documento, p_peticionHttp) =>
					{
						string v_url = p_peticionHttp.DameUrlBaseOrigen();
						p_documento.Servers = new List<OpenApiServer>
						{
							new OpenApiServer
							{
								Url = v_url
							}
						};
					});
				});
				app.UseSwaggerUI(p_opciones =>
				{
					foreach (ApiVersionDescription v_descripcion in p_proveedorDeVersion.ApiVersionDescriptions)
					{
						string v_grupo = v_descripcion.GroupName;
						// The endpoint path has no leading slash, so it resolves relative to the
						// UI page at RoutePrefix, which matches the RutaUI prefix in the route
						// template, e.g. "doc/v1/miapi.yaml" under "/api/".
						p_opciones.SwaggerEndpoint(v_plantilla.Replace("{documentName}", v_grupo), v_grupo.ToUpperInvariant());
					}
					p_opciones.RoutePrefix = p_opcionesDeDocumentacion.RutaUI;
					p_opciones.DocumentTitle = p_opcionesDeDocumentacion.Titulo;
					p_opciones.DisplayRequestDuration();
					p_opciones.EnableDeepLinking();
					p_opciones.EnableFilter();
					p_opciones.ShowCommonExtensions();
					p_opciones.EnableValidator("https://online.swagger.io/validator");
					// The stylesheet and script are injected only when Usa was given non-empty
					// values.
					if (!string.IsNullOrEmpty(css))
					{
						p_opciones.InjectStylesheet(css);
					}
					if (!string.IsNullOrEmpty(script))
					{
						p_opciones.InjectJavascript(script);
					}
				});
			}
		}

		public interface IConfiguracion
		{
			void Configura(IApplicationBuilder p_aplicacion);
		}

		/// <summary>
		/// Null means nothing will be configured.
		/// </summary>
		private IConfiguracion configuracion;

		IConfiguracion IOpcionesConfigurablesUnicas<IConfiguracion>.Configuracion
		{
			get
			{
				return configuracion;
			}
			set
			{
				configuracion = value;
			}
		}

		public void Quita()
		{
			configuracion = null;
		}

		public void Usa(string p_script = null, string p_css = null)
		{
			configuracion = new Configuracion(p_script, p_css);
		}

		/// <summary>
		/// Called with the built application; it does nothing until Usa has been called or after
		/// Quita.
		/// </summary>
		internal void Configura(IApplicationBuilder p_aplicacion)
		{
			configuracion?.Configura(p_aplicacion);
		}
	}
	public class OpcionesDeDocumentacion
	{
		public bool Habilitada { get; set; }

		public string Titulo { get; set; }

		public string Descripcion { get; set; }

		public string Ruta { get; set; }

		public string RutaUI { get; set; } = "";

	}
}
