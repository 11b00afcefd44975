namespace Dalrazo.Api.Configuraciones;

using System.Reflection;
using System.Runtime.Serialization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.OpenApi;
using Dalrazo.Inyecciones.Configuraciones;
using Swashbuckle.AspNetCore.SwaggerGen;

/// <summary>
/// Opciones de inyección de documentación para <b>Dalrazo Framework.</b>
/// </summary>
/// <remarks>
/// El estado de estas opciones se encuentra en <see cref="Dalrazo.Api.ConfiguracionDelApi.DocumentacionInyectada"/>.
/// </remarks>
public class OpcionesDeInyeccionDeDocumentacion : IOpcionesDeInyeccion, IOpcionesConfigurablesUnicas<OpcionesDeInyeccionDeDocumentacion.IConfiguracion>
{
    /// <summary>
    /// Holds the only configuration. Null means documentation is off, every filter method throws,
    /// and Configura registers nothing.
    /// </summary>
    private IConfiguracion? configuracion;

    /// <summary>
    /// Lets the injection framework read or replace the configuration without a public setter.
    /// Assigning a new one drops every filter added to the previous one.
    /// </summary>
    IConfiguracion? IOpcionesConfigurablesUnicas<IConfiguracion>.Configuracion
	{
		get => configuracion;
		set => configuracion = value;
	}

    /// <summary>
    /// Elimina la configuración.
    /// </summary>
    public void Quita() => configuracion = null;
    
    /// <summary>
    /// Utiliza esta configuración para la documentación.
    /// </summary>
    /// <param name="p_opciones"></param>
    /// <remarks>
    /// Esta documentación estará basada en <see href="https://learn.microsoft.com/en-us/aspnet/core/tutorials/web-api-help-pages-using-swagger?view=aspnetcore-8.0">Swashbuckle</see>.
    /// </remarks>
    public void Usa(ref OpcionesDeDocumentacion p_opciones)
    {
        // Replaces any earlier configuration, so filters added before this call are lost. Call Usa
        // first, then add filters.
        configuracion = new ConfiguracionSwagger(ref p_opciones);
    }

    /// <summary>
    /// Incluye un filtro de documento de OpenApi en la configuración de Swagger.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="p_argumentos"></param>
    public void IncluyeFiltroDeDocumento<T>(params object?[]? p_argumentos) where T : IDocumentFilter
    {
        // Every include and remove method needs Usa to have run first. Only a missing
        // configuration throws here.
        if (configuracion == null)
        {
            throw new InvalidOperationException("No se ha establecido ninguna configuración a la que añadir un filtro");
        }

        // Arguments are forwarded unchanged. Null or no arguments leaves the filter to be built
        // from its constructor and registered services alone.
        configuracion.IncluyeFiltroDeDocumento<T>(p_argumentos);
    }

    /// <summary>
    /// Quita un filtro de documento de OpenApi en la configuración de Swagger.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public void QuitaFiltroDeDocumento<T>() where T : IDocumentFilter
    {
        // Removing a filter type that was never included does nothing. The only failure is having
        // no configuration.
        if (configuracion == null)
        {
            throw new InvalidOperationException("No se ha establecido ninguna configuración a la que quitar un filtro");
        }

        configuracion.QuitaFiltroDeDocumento<T>();
    }

    /// <summary>
    /// Incluye un filtro de operación de OpenApi en la configuración de Swagger.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="p_argumentos"></param>
    public void IncluyeFiltroDeOperacion<T>(params object?[]? p_argumentos) where T : IOperationFilter
    {
        if (configuracion == null)
        {
            throw new InvalidOperationException("No se ha establecido ninguna configuración a la que añadir un filtro");
        }

        configuracion.IncluyeFiltroDeOperacion<T>(p_argumentos);
    }

    /// <summary>
    /// Quita un filtro de operación de OpenApi en la configuración de Swagger.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public void QuitaFiltroDeOperacion<T>() where T : IOperationFilter
    {
        if (configuracion == null)
        {
            throw new InvalidOperationException("No se ha establecido ninguna configuración a la que quitar un filtro");
        }

        configuracion.QuitaFiltroDeOperacion<T>();
    }

    /// <summary>
    /// Incluye un filtro de esquema de OpenApi en la configuración de Swagger.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="p_argumentos"></param>
    public void IncluyeFiltroDeEsquema<T>(params object?[]? p_argumentos) where T : ISchemaFilter
    {
        if (configuracion == null)
        {
            throw new InvalidOperationException("No se ha establecido ninguna configuración a la que añadir un filtro");
        }

        configuracion.IncluyeFiltroDeEsquema<T>(p_argumentos);
    }

    /// <summary>
    /// Quita un filtro de esquema de OpenApi en la configuración de Swagger.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public void QuitaFiltroDeEsquema<T>() where T : ISchemaFilter
    {
        if (configuracion == null)
        {
            throw new InvalidOperationException("No se ha establecido ninguna configuración a la que quitar un filtro");
        }

        configuracion.QuitaFiltroDeEsquema<T>();
    }

    /// <summary>
    /// Incluye un filtro de parámetro de OpenApi en la configuración de Swagger.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="p_argumentos"></param>
    public void IncluyeFiltroDeParametro<T>(params object?[]? p_argumentos) where T : IParameterFilter
    {
        if (configuracion == null)
        {
            throw new InvalidOperationException("No se ha establecido ninguna configuración a la que añadir un filtro");
        }

        configuracion.IncluyeFiltroDeParametro<T>(p_argumentos);
    }

    /// <summary>
    /// Quita un filtro de parámetro de OpenApi en la configuración de Swagger.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public void QuitaFiltroDeParametro<T>() where T : IParameterFilter
    {
        if (configuracion == null)
        {
            throw new InvalidOperationException("No se ha establecido ninguna configuración a la que quitar un filtro");
        }

        configuracion.QuitaFiltroDeParametro<T>();
    }

    /// <summary>
    /// Incluye un filtro de cuerpo de OpenApi en la configuración de Swagger.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="p_argumentos"></param>
    public void IncluyeFiltroDeCuerpo<T>(params object?[]? p_argumentos) where T : IRequestBodyFilter
    {
        if (configuracion == null)
        {
            throw new InvalidOperationException("No se ha establecido ninguna configuración a la que añadir un filtro");
        }

        configuracion.IncluyeFiltroDeCuerpo<T>(p_argumentos);
    }

    /// <summary>
    /// Quita un filtro de cuerpo de OpenApi en la configuración de Swagger.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public void QuitaFiltroDeCuerpo<T>() where T : IRequestBodyFilter
    {
        if (configuracion == null)
        {
            throw new InvalidOperationException("No se ha establecido ninguna configuración a la que quitar un filtro");
        }

        configuracion.QuitaFiltroDeCuerpo<T>();
    }

    /// <summary>
    /// Configura el api.
    /// </summary>
    /// <param name="p_servicios"></param>
    internal void Configura(IServiceCollection p_servicios)
    {
        // With no configuration, AddSwaggerGen is never called and no OpenAPI document exists.
        configuracion?.Configura(p_servicios);
    }
    
    /// <summary>
    /// Interface de una configuración de documentación.
    /// </summary>
    public interface IConfiguracion
    {
        /// <summary>
        /// Incluye un filtro de documento de OpenApi.
        /// </summary>
        /// <typeparam name="T">
        /// Tipo del filtro.
        /// El filtro deberá implementar <see cref="IDocumentFilter"/>
        /// </typeparam>
        /// <param name="p_argumentos">
        /// Argumentos que se pasarán al filtro.
        /// </param>
        /// <remarks>
        /// La referencia del filtro se guardará en una lista de filtros de OpenApi para ser usada en la configuración.
        /// </remarks>
        void IncluyeFiltroDeDocumento<T>(params object?[]? p_argumentos) where T : IDocumentFilter;
        
        /// <summary>
        /// Quita un filtro de documento de OpenApi.
        /// </summary>
        /// <typeparam name="T">
        /// Tipo del filtro.
        /// El filtro deberá implementar <see cref="IDocumentFilter"/>
        /// </typeparam>
        void QuitaFiltroDeDocumento<T>() where T : IDocumentFilter;

        /// <summary>
        /// Incluye un filtro de esquema de OpenApi.
        /// </summary>
        /// <typeparam name="T">
        /// Tipo del filtro.
        /// El filtro deberá implementar <see cref="ISchemaFilter"/>
        /// </typeparam>
        /// <param name="p_argumentos">
        /// Argumentos que se pasarán al filtro.
        /// </param>
        /// <remarks>
        /// La referencia del filtro se guardará en una lista de filtros de OpenApi para ser usada en la configuración.
        /// </remarks>
        void IncluyeFiltroDeEsquema<T>(params object?[]? p_argumentos) where T : ISchemaFilter;
        
        /// <summary>
        /// Quita un filtro de esquema de OpenApi.
        /// </summary>
        /// <typeparam name="T">
        /// Tipo del filtro.
        /// El filtro deberá implementar <see cref="ISchemaFilter"/>
        /// </typeparam>
        void QuitaFiltroDeEsquema<T>() where T : ISchemaFilter;

        /// <summary>
        /// Incluye un filtro de operación de OpenApi.
        /// </summary>
        /// <typeparam name="T">
        /// Tipo del filtro.
        /// El filtro deberá implementar <see cref="IOperationFilter"/>
        /// </typeparam>
        /// <param name="p_argumentos">
        /// Argumentos que se pasarán al filtro.
        /// </param>
        /// <remarks>
        /// La referencia del filtro se guardará en una lista de filtros de OpenApi para ser usada en la configuración.
        /// </remarks>
        void IncluyeFiltroDeOperacion<T>(params object?[]? p_argumentos) where T : IOperationFilter;
        
        /// <summary>
        /// Quita un filtro de operación de OpenApi.
        /// </summary>
        /// <typeparam name="T">
        /// Tipo del filtro.
        /// El filtro deberá implementar <see cref="IOperationFilter"/>
        /// </typeparam>
        void QuitaFiltroDeOperacion<T>() where T : IOperationFilter;
        
        /// <summary>
        /// Incluye un filtro de parámetro de OpenApi.
        /// </summary>
        /// <typeparam name="T">
        /// Tipo del filtro.
        /// El filtro deberá implementar <see cref="IParameterFilter"/>
        /// </typeparam>
        /// <param name="p_argumentos">
        /// Argumentos que se pasarán al filtro.
        /// </param>
        /// <remarks>
        /// La referencia del filtro se guardará en una lista de filtros de OpenApi para ser usada en la configuración.
        /// </remarks>
        void IncluyeFiltroDeParametro<T>(params object?[]? p_argumentos) where T : IParameterFilter;
        
        /// <summary>
        /// Quita un filtro de parámetro de OpenApi.
        /// </summary>
        /// <typeparam name="T">
        /// Tipo del filtro.
        /// El filtro deberá implementar <see cref="IParameterFilter"/>
        /// </typeparam>
        void QuitaFiltroDeParametro<T>() where T : IParameterFilter;
        
        /// <summary>
        /// Incluye un filtro de cuerpo de OpenApi.
        /// </summary>
        /// <typeparam name="T">
        /// Tipo del filtro.
        /// El filtro deberá implementar <see cref="IRequestBodyFilter"/>
        /// </typeparam>
        /// <param name="p_argumentos">
        /// Argumentos que se pasarán al filtro.
        /// </param>
        /// <remarks>
        /// La referencia del filtro se guardará en una lista de filtros de OpenApi para ser usada en la configuración.
        /// </remarks>
        void IncluyeFiltroDeCuerpo<T>(params object?[]? p_argumentos) where T : IRequestBodyFilter;
        
        /// <summary>
        /// Quita un filtro de cuerpo de OpenApi.
        /// </summary>
        /// <typeparam name="T">
        /// Tipo del filtro.
        /// El filtro deberá implementar <see cref="IRequestBodyFilter"/>
        /// </typeparam>
        void QuitaFiltroDeCuerpo<T>() where T : IRequestBodyFilter;
        
        /// <summary>
        /// Configura la documentación.
        /// </summary>
        /// <param name="p_servicios"></param>
        void Configura(IServiceCollection p_servicios);
    }

    /// <summary>
    /// Interface de un filtro de OpenApi.
    /// </summary>
    private interface IFiltro
    {
        /// <summary>
        /// Tipo del filtro.
        /// </summary>
        Type Tipo { get; }

        /// <summary>
        /// Retorna el descriptor del filtro.
        /// </summary>
        FilterDescriptor DameDescriptor();
    }

    /// <summary>
    /// Configuración de <see href="https://learn.microsoft.com/en-us/aspnet/core/tutorials/web-api-help-pages-using-swagger?view=aspnetcore-8.0">Swashbuckle</see>.
    /// </summary>
    private class ConfiguracionSwagger : IConfiguracion
    {
        //fields
        //-------------------------------------------------
        private readonly OpcionesDeDocumentacion opciones;

        /// <summary>
        /// Filtros de documentación de Swashbuckle.
        /// </summary>
        private readonly List<IFiltro> filtros = [];

        /// <summary>
        /// Tipo de cada nombre de esquema dado por su nombre de tipo.
        /// </summary>
        private readonly System.Collections.Concurrent.ConcurrentDictionary<string, Type> esquemas = new();

        //ctor
        //-------------------------------------------------
        /// <summary>
        /// Inicializa una nueva instancia de la clase <see cref="ConfiguracionSwagger"/>.
        /// </summary>
        /// <param name="p_opciones"></param>
        public ConfiguracionSwagger(ref OpcionesDeDocumentacion p_opciones)
        {
            // Habilitada is read once, when Configura runs. The other option values are read
            // later, when Swagger's options are first built.
            opciones = p_opciones;
        }

        //methods
        //-------------------------------------------------

        /// <summary>
        /// Incluye un filtro de OpenApi.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="p_argumentos"></param>
        private void IncluyeFiltro<T>(params object?[]? p_argumentos)
        {
            // Nothing is de-duplicated. Including the same type twice yields two descriptors, and
            // the filter runs twice.
            filtros.Add(new Filtro<T>(p_argumentos));
        }
        
        /// <summary>
        /// Quita un filtro de OpenApi.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        private void QuitaFiltro<T>()
        {
            //extraemos el filtro que coincida con el tipo
            foreach (var filtro in filtros.Where(c => c is Filtro<T>).ToList())
            {
                // Removes every registration of exactly T, whatever its arguments. The ToList
                // snapshot is required because removing from a list while enumerating it throws. A
                // subclass of T registered as its own type stays.
                filtros.Remove(filtro);
            }
        }

        /// <summary>
        /// Configura Swagger.
        /// </summary>
        /// <param name="p_servicios"></param>
        public void Configura(IServiceCollection p_servicios)
        {
            // When disabled, no Swagger services are added and registered filters are ignored.
            if (!opciones.Habilitada)
            {
                return;
            }

            // The application's documentation step reads these same options.
            p_servicios.AddSingleton(Microsoft.Extensions.Options.Options.Create(opciones));
            
            //añadimos  generación de openapi al api
            p_servicios.AddSwaggerGen(p_opcionesDeSwaggerGen =>
            {
                // Subtypes appear in schemas as oneOf alternatives instead of being merged into
                // the base schema.
                p_opcionesDeSwaggerGen.UseOneOfForPolymorphism();

                //pedimos el IApiVersionDescriptionProvider para poder iterar las versiones del api
                //y poder documentar cada una de ellas; el contenedor se libera al terminar
                using var serviceProvider = p_servicios.BuildServiceProvider();
                // GetRequiredService throws unless versioning's API explorer is already in the
                // collection when Swagger's options are built. So versioning must be configured
                // whenever documentation is enabled.
                var provider = serviceProvider.GetRequiredService<Asp.Versioning.ApiExplorer.IApiVersionDescriptionProvider>();
                // An embedded description resource takes precedence over opciones.Descripcion, and
                // its text is the same for every version document.
                var descripcion = ExtraeDescripcionDelApi(System.Reflection.Assembly.GetEntryAssembly()!);

                //creamos un documento de api por cada versión del api
                foreach (var description in provider.ApiVersionDescriptions)
                {
                    // The group name is both the document name and its version label. With the
                    // format "'v'VVV", version 1.0 gives "v1" and 2.1 gives "v2.1", one document
                    // each.
                    p_opcionesDeSwaggerGen.SwaggerDoc(description.GroupName, new()
                    {
                        Title = opciones.Titulo,
                        Description = descripcion ?? opciones.Descripcion,
                        Version = description.GroupName,
                    });
                }

                //añadimos comentarios XML para poder hacer uso de la documentación completa del api

                var documentacionRuta = opciones.Ruta;
                string[] files;

                try
                {
                    // Only files directly in this folder are loaded, not subfolders. Every .xml
                    // file found is treated as XML documentation.
                    files = Directory.GetFiles(documentacionRuta, "*.xml");
                }
                catch (DirectoryNotFoundException)
                {
                    // Only a missing folder is tolerated. The current directory and its subfolders
                    // are traced to help locate the build output, and generation continues without
                    // XML comments. Other IO errors propagate.
                    System.Diagnostics.Trace.WriteLine($"{documentacionRuta} no existe. No hay documentación.");
                    System.Diagnostics.Trace.WriteLine($"Carpeta actual: {Directory.GetCurrentDirectory()}");

                    foreach (var directory in Directory.GetDirectories("."))
                    {
                        System.Diagnostics.Trace.WriteLine($"   {directory}");
                    }

                    files = [];
                }

                foreach (var file in files)
                {
                    // Passing true also uses controller XML summaries as tag descriptions.
                    p_opcionesDeSwaggerGen.IncludeXmlComments(file, true);
                }

                // "Bearer" is the key that security requirements must use to reference this
                // scheme. As an HTTP bearer scheme, clients send "Authorization: Bearer <token>".
                // BearerFormat is only a hint.
                p_opcionesDeSwaggerGen.AddSecurityDefinition("Bearer", new OpenApiSecurityScheme()
                {
                    Scheme = "bearer",
                    BearerFormat = "JWT",
                    Name = "Authorization",
                    In = ParameterLocation.Header,
                    Type = SecuritySchemeType.Http,
                    Description = "Introduzca su token de autorización.",
                });

                //añadimos los filtros que se hayan registrado
                foreach (var filtro in filtros.Where(f => f.Tipo.IsAssignableTo(typeof(IOperationFilter)))
                                              .Select(f => f.DameDescriptor()))
                {
                    // The filter list is read when Swagger's options are built, not when Configura
                    // runs. Filters included or removed in between still take effect. Each kind
                    // keeps registration order and is appended after any descriptors already
                    // present.
                    p_opcionesDeSwaggerGen.OperationFilterDescriptors.Add(filtro);
                }

                // A type implementing several filter interfaces is added to each matching list
                // with the same arguments, so it runs once per role.
                foreach (var filtro in filtros.Where(f => f.Tipo.IsAssignableTo(typeof(ISchemaFilter)))
                                              .Select(f => f.DameDescriptor()))
                {
                    p_opcionesDeSwaggerGen.SchemaFilterDescriptors.Add(filtro);
                }

                foreach (var filtro in filtros.Where(f => f.Tipo.IsAssignableTo(typeof(IParameterFilter)))
                                              .Select(f => f.DameDescriptor()))
                {
                    p_opcionesDeSwaggerGen.ParameterFilterDescriptors.Add(filtro);
                }

                foreach (var filtro in filtros.Where(f => f.Tipo.IsAssignableTo(typeof(IRequestBodyFilter)))
                                              .Select(f => f.DameDescriptor()))
                {
                    p_opcionesDeSwaggerGen.RequestBodyFilterDescriptors.Add(filtro);
                }

                foreach (var filtro in filtros.Where(f => f.Tipo.IsAssignableTo(typeof(IDocumentFilter)))
                                              .Select(f => f.DameDescriptor()))
                {
                    p_opcionesDeSwaggerGen.DocumentFilterDescriptors.Add(filtro);
                }

                // Schema ids must differ across all documented types. See NombreDeEsquema for the
                // precedence.
                p_opcionesDeSwaggerGen.CustomSchemaIds(NombreDeEsquema);
                // Actions and properties marked [Obsolete] are left out of every document.
                p_opcionesDeSwaggerGen.IgnoreObsoleteActions();
                p_opcionesDeSwaggerGen.IgnoreObsoleteProperties();
            });
        }

        /// <summary>
        /// Nombre del esquema.
        /// </summary>
        /// <param name="p_tipo"></param>
        /// <returns></returns>
        private string NombreDeEsquema(Type p_tipo)
        {
            // This lookup includes inherited attributes, so a base class's EsquemaAttribute names
            // its derived types too. DataContractAttribute is not inherited, so it applies only
            // where declared.
            var esquema = p_tipo.GetCustomAttribute<Atributos.EsquemaAttribute>();

            // A null Nombre falls through to the data contract name, then to the type name.
            if (esquema?.Nombre != null)
            {
                return esquema.Nombre;
            }

            var nombre = p_tipo.GetCustomAttribute<DataContractAttribute>()?.Name;

            if (nombre != null)
            {
                return nombre;
            }

            // A closed generic is named after its arguments, so Pagina<Pedido> gives
            // "PaginaOfPedido" and Pagina<Linea> "PaginaOfLinea".
            var v_nombre = p_tipo.IsConstructedGenericType
                ? $"{p_tipo.Name.Split('`')[0]}Of{string.Join("And", p_tipo.GetGenericArguments().Select(NombreDeEsquema))}"
                : p_tipo.Name;

            // The first type to take a name keeps it; a same-named type from another namespace
            // gets its namespace in front.
            return esquemas.GetOrAdd(v_nombre, p_tipo) == p_tipo ? v_nombre : $"{p_tipo.Namespace}.{v_nombre}";
        }
        
        /// <summary>
        /// Extrae la descripción del api del recurso correspondiente.
        /// </summary>
        /// <param name="p_ensamblado"></param>
        /// <returns></returns>
        private string? ExtraeDescripcionDelApi(System.Reflection.Assembly p_ensamblado)
        {
            // Manifest names are namespace-qualified, so "MiApi.Docs.Descripcion.md" matches. The
            // match is case-insensitive, and if several resources match, the first one returned
            // wins.
            var recurso = p_ensamblado.GetManifestResourceNames()
                                      .Where(p_nombreDeRecurso => p_nombreDeRecurso.EndsWith("Descripcion.md", StringComparison.OrdinalIgnoreCase))
                                      .FirstOrDefault();
            
            if (recurso is null)
            {
                return null;
            }

            using var stream = p_ensamblado.GetManifestResourceStream(recurso);

            // Read as UTF-8. StreamReader detects and strips a byte order mark by default.
            using var reader = new StreamReader(stream!, System.Text.Encoding.UTF8);

            // The whole resource becomes the description, with its Markdown passed through
            // unchanged.
            return reader.ReadToEnd();
        }

        /// <inheritdoc/>
        public void IncluyeFiltroDeDocumento<T>(params object?[]? p_argumentos) where T : IDocumentFilter
        {
            // Every kind goes into one shared list. The type's interfaces decide where it is added
            // in Configura, not which method included it.
            IncluyeFiltro<T>(p_argumentos);
        }

        /// <inheritdoc/>
        public void QuitaFiltroDeDocumento<T>() where T : IDocumentFilter
        {
            QuitaFiltro<T>();
        }

        /// <inheritdoc/>
        public void IncluyeFiltroDeEsquema<T>(params object?[]? p_argumentos) where T : ISchemaFilter
        {
            IncluyeFiltro<T>(p_argumentos);
        }

        /// <inheritdoc/>
        public void QuitaFiltroDeEsquema<T>() where T : ISchemaFilter
        {
            QuitaFiltro<T>();
        }

        /// <inheritdoc/>
        public void IncluyeFiltroDeOperacion<T>(params object?[]? p_argumentos) where T : IOperationFilter
        {
            IncluyeFiltro<T>(p_argumentos);
        }

        /// <inheritdoc/>
        public void QuitaFiltroDeOperacion<T>() where T : IOperationFilter
        {
            QuitaFiltro<T>();
        }

        /// <inheritdoc/>
        public void IncluyeFiltroDeParametro<T>(params object?[]? p_argumentos) where T : IParameterFilter
        {
            IncluyeFiltro<T>(p_argumentos);
        }

        /// <inheritdoc/>
        public void QuitaFiltroDeParametro<T>() where T : IParameterFilter
        {
            QuitaFiltro<T>();
        }

        /// <inheritdoc/>
        public void IncluyeFiltroDeCuerpo<T>(params object?[]? p_argumentos) where T : IRequestBodyFilter
        {
            IncluyeFiltro<T>(p_argumentos);
        }

        /// <inheritdoc/>
        public void QuitaFiltroDeCuerpo<T>() where T : IRequestBodyFilter
        {
            QuitaFiltro<T>();
        }
        
        /// <summary>
        /// Filtro de OpenApi.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        private class Filtro<T> : IFiltro
        {
            /// <summary>
            /// Inicializa una nueva instancia de la clase <see cref="Filtro{T}"/>.
            /// </summary>
            /// <param name="p_argumentos"></param>
            public Filtro(object?[]? p_argumentos)
            {
                // The array is kept as passed and used only when descriptors are built.
                Argumentos = p_argumentos;
            }
            
            /// <summary>
            /// Tipo del filtro.
            /// </summary>
            public Type Tipo => typeof(T);
            
            /// <summary>
            /// Argumentos que se pasarán al filtro.
            /// </summary>
            public object?[]? Argumentos { get; }

            /// <summary>
            /// Retorna el descriptor del filtro.
            /// </summary>
            /// <returns></returns>
            public FilterDescriptor DameDescriptor()
            {
                // Swashbuckle creates the filter from Type through dependency injection, passing
                // Arguments to its constructor together with resolved services.
                return new()
                {
                    Type = typeof(T),
                    Arguments = Argumentos
                };
            }
        }
    }
}
