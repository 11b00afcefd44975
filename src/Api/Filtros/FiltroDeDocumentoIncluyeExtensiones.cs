/*
 * Copies route descriptions and controller-level OpenAPI extensions into the generated document.
 * For every described action it reads the method's DescripcionRuta attribute to fill the matching
 * path's description. It also reads the declaring controller's ExtensionOpenApi attributes and
 * adds them as extension entries to the tag named after that controller.
 */
using System.Reflection;
using Dalrazo.Api.Atributos;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace Dalrazo.Api.Filtros;

public class FiltroDeDocumentoIncluyeExtensiones: IDocumentFilter
{
    public void Apply(Microsoft.OpenApi.OpenApiDocument p_documento, DocumentFilterContext p_contexto)
    {
        foreach (var v_description in p_contexto.ApiDescriptions)
        {
            if (v_description.TryGetMethodInfo(out MethodInfo v_metodo))
            {
                DescripcionRutaAttribute? v_descripcionRuta = v_metodo.GetCustomAttribute<DescripcionRutaAttribute>();
                
                Type v_tipoControlador = v_metodo.DeclaringType!;
                IEnumerable<ExtensionOpenApiAttribute>? v_extensiones = v_tipoControlador.GetCustomAttributes<ExtensionOpenApiAttribute>();
                // RelativePath has no leading slash, so one is prefixed before looking up the
                // document path; a null or empty Descripcion leaves the path unchanged.
                if (v_descripcionRuta != null && !string.IsNullOrEmpty(v_descripcionRuta.Descripcion) && p_documento.Paths.TryGetValue("/"+v_description.RelativePath, out var pathItem))
                {
                    pathItem.Description = v_descripcionRuta.Descripcion;
                }

                // The tag name drops the Controller suffix, so PedidosController matches tag
                // Pedidos; controllers without that suffix get no extensions.
                if (v_extensiones.Any() && v_tipoControlador.Name.EndsWith("Controller"))
                {
                    String v_nombre = v_tipoControlador.Name.Substring(0,v_tipoControlador.Name.Length - "Controller".Length);
                    foreach (var v_tag in p_documento.Tags.Where(p_tag=>p_tag.Name==v_nombre))
                    {
                        if (v_tag != null)
                        {
                            if(v_tag.Extensions is null)
                            {
                                v_tag.Extensions = new Dictionary<string, Microsoft.OpenApi.IOpenApiExtension>();
                            }
                            // Añadimos las extensiones, una por una
                            foreach (ExtensionOpenApiAttribute v_extension in v_extensiones)
                            {
                                // Only string values are supported; any other Valor throws
                                // NotSupportedException and stops the document filter.
                                Microsoft.OpenApi.JsonNodeExtension? v_valor=
                                    v_extension.Valor switch
                                    {
                                        string v_texto => new Microsoft.OpenApi.JsonNodeExtension(
                                            v_texto
                                        ),
                                        _ => throw new NotSupportedException()
                                    };
                                // Every action of a controller revisits the same tag, so TryAdd
                                // keeps the first value for a key instead of throwing on the
                                // repeat.
                                v_tag.Extensions.TryAdd(v_extension.Extension, v_valor);
                            }
                        }
                    }
                }
            }
        }
    }
}
