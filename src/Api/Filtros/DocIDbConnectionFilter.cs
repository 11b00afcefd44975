using Microsoft.OpenApi;
using Swashbuckle.AspNetCore.SwaggerGen;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Dalrazo.Api.Filtros
{
    /// <summary>
    /// Filtro que sustituye en la documentación los parametros de IDbConnection del metodo que pide conexión por la cabecera de sesión.
    /// Además de añadir el código de que la sesión ha caducado para que sea documentado.
    /// </summary>
    internal class DocIDbConnectionFilter : IOperationFilter
    {
        public void Apply(OpenApiOperation operation, OperationFilterContext context)
        {
            var v_parametros = context.ApiDescription.ActionDescriptor.Parameters;
            // Only the first IDbConnection parameter is handled.
            var v_parametroIDbConnection = v_parametros.FirstOrDefault(p_parametro => typeof(IDbConnection).IsAssignableFrom(p_parametro.ParameterType));

            if(v_parametroIDbConnection != null)
            {
                // The session header stands in for the connection in the documentation.
                operation.Parameters.Add(new OpenApiParameter
                {
                    Name = "ssid",
                    In = ParameterLocation.Header,
                    AllowEmptyValue =false,
                    Schema = new OpenApiSchema { Type = Microsoft.OpenApi.JsonSchemaType.String },
                    Description = "Id de sesión obtenido en el método de inicio de sesión.",
                });

                // The connection's properties appear as parameters named after it plus ".", for
                // example "con.ConnectionString", and are removed. ToArray copies the matches so
                // removal does not alter the sequence being enumerated.
                foreach (var v_parametro in operation.Parameters.Where(p_parametro => p_parametro.Name.StartsWith(v_parametroIDbConnection.Name + ".", StringComparison.OrdinalIgnoreCase)).ToArray())
                {
                    operation.Parameters.Remove(v_parametro);
                }

                // An existing 401 response is kept, so its description is not overwritten.
                if(!operation.Responses.ContainsKey("401"))
                {
                    operation.Responses.Add("401", new OpenApiResponse
                    {
                        Description = "No autorizado."
                    });
                }
            }
        }
    }
}
