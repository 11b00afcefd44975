/*
 * Sets an operation's external documentation link from the EnlaceDocumentacion attribute on its
 * action method. Operations without the attribute are left unchanged.
 */
using System.Reflection;
using Microsoft.OpenApi;
using Dalrazo.Api.Atributos;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace Dalrazo.Api.Filtros;

public class FiltroDeOperacionEnlaceDocumentacion : IOperationFilter
{
    public void Apply(OpenApiOperation p_operacion, OperationFilterContext p_contexto)
    {
        if (!p_contexto.ApiDescription.TryGetMethodInfo(out MethodInfo metodo) || metodo == null)
            return;

        var v_enlaceDocumentacion = metodo.GetCustomAttribute<EnlaceDocumentacionAttribute>();
        if (v_enlaceDocumentacion == null)
            return;

        // new Uri throws UriFormatException when Url is relative or malformed, which stops
        // document generation.
        p_operacion.ExternalDocs = new OpenApiExternalDocs
        {
            Description = v_enlaceDocumentacion.Descripcion,
            Url = new Uri(v_enlaceDocumentacion.Url)
        };
    }
}
