using Microsoft.OpenApi;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace Dalrazo.Api.Filtros;

/// <summary>
/// Un documento swagger está en formato json, y no en formato text, por lo que es interesante dejar en la documentación únicamente los endpoints con formato json
/// </summary>
public class FiltroDeOperacionEliminaTipoDeContenidoTexto:IOperationFilter
{
    /// <summary>
    /// Removes the text/plain media type from every response so that only the other formats are
    /// documented. Responses without content are passed over.
    /// </summary>
    public void Apply(OpenApiOperation operation, OperationFilterContext context)
    {
        foreach (var (_, v_respuesta) in operation.Responses)
        {
            foreach (var v_parTipoContenido in v_respuesta.Content?.Where(p=>p.Key=="text/plain") ?? [])
            {
                // Each match is removed while Content is still being enumerated with Where.
                v_respuesta.Content.Remove(v_parTipoContenido);
            }
        }
    }
}
