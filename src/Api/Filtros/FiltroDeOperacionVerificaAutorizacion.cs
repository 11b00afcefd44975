/*
 * Swashbuckle operation filter that marks actions needing authorization in the generated document.
 * For such actions it adds 401 and 403 responses if they are missing. It registers an HTTP bearer
 * security scheme named "Bearer" in the document once, then makes it the operation's security
 * requirement.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.OpenApi;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace Dalrazo.Api.Filtros
{
	public class FiltroDeOperacionVerificaAutorizacion : IOperationFilter
	{
		public void Apply(OpenApiOperation p_operacion, OperationFilterContext p_contexto)
		{
			// Descriptions that have no backing method are left unchanged.
			if (!p_contexto.ApiDescription.TryGetMethodInfo(out var v_info) || v_info is null)
			{
				return;
			}
			bool v_requierenPermisos = false;
			// An Authorize attribute on the controller applies unless the action has
			// AllowAnonymous. Without one, only an Authorize attribute on the action itself
			// counts.
			if (v_info.MemberType is MemberTypes.Method)
			{
				v_requierenPermisos = v_info.DeclaringType.GetCustomAttributes(inherit: true).OfType<AuthorizeAttribute>().Any();
				if (v_requierenPermisos)
				{
					v_requierenPermisos = !v_info.GetCustomAttributes(inherit: true).OfType<AllowAnonymousAttribute>().Any();
				}
				else
				{
					v_requierenPermisos = v_info.GetCustomAttributes(inherit: true).OfType<AuthorizeAttribute>().Any();
				}
			}
			if (!v_requierenPermisos)
			{
				return;
			}
			// Existing 401 or 403 entries are kept, so descriptions set elsewhere are not
			// overwritten.
			if (!p_operacion.Responses.Any(r => r.Key == StatusCodes.Status401Unauthorized.ToString()))
			{
				p_operacion.Responses.Add(StatusCodes.Status401Unauthorized.ToString(), new OpenApiResponse
				{
					Description = "No autorizado"
				});
			}
			if (!p_operacion.Responses.Any(r => r.Key == StatusCodes.Status403Forbidden.ToString()))
			{
				p_operacion.Responses.Add(StatusCodes.Status403Forbidden.ToString(), new OpenApiResponse
				{
					Description = "Prohibido"
				});
			}
			// The scheme is added only on the first protected operation; later operations reuse
			// it.
			if (p_contexto.Document.Components?.SecuritySchemes?.ContainsKey("Bearer") != true)
			{
				p_contexto.Document.AddComponent("Bearer", new OpenApiSecurityScheme
				{
					Scheme = "bearer",
					BearerFormat = "JWT",
					Name = "Authorization",
					In = ParameterLocation.Header,
					Type = SecuritySchemeType.Http,
					Description = "Introduzca su token de autorización."
				});
			}
			// This replaces any security list already on the operation; the scope list is empty
			// because bearer schemes have no scopes.
			p_operacion.Security = new List<OpenApiSecurityRequirement>
			{
				new OpenApiSecurityRequirement
				{
					{
						new OpenApiSecuritySchemeReference("Bearer", p_contexto.Document),
						new List<string>()
					}
				}
			};
		}
	}
}
