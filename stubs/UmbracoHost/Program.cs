// Stand-in for the Umbraco host: finds and runs the plug-in's composer as Umbraco does, serves the
// back-office routes, and renders the published content of appsettings.json as plain pages.
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Umbraco.Cms.Core.Composing;
using Umbraco.Cms.Core.Configuration.Models;
using Umbraco.Cms.Core.DependencyInjection;
using UmbracoHost;

var builder = WebApplication.CreateBuilder(args);
builder.Host.UseDefaultServiceProvider(options =>
{
    // The Umbraco core services that UmbracoBuilder registers need a database that this host lacks.
    options.ValidateOnBuild = false;
    options.ValidateScopes = false;
});

var loggerFactory = NullLoggerFactory.Instance;
var typeFinder = new TypeFinder(
    loggerFactory.CreateLogger<TypeFinder>(),
    new DefaultUmbracoAssemblyProvider(typeof(Program).Assembly, loggerFactory, null),
    new TypeFinderConfig(Options.Create(new TypeFinderSettings())));
var typeLoader = new TypeLoader(typeFinder, loggerFactory.CreateLogger<TypeLoader>(), typeFinder.AssembliesToScan);
new UmbracoBuilder(builder.Services, builder.Configuration, typeLoader).AddComposers().Build();

StandIns.Register(builder.Services);
// As Umbraco does, the assemblies it scans for composers also serve their controllers.
var mvc = builder.Services.AddControllers().AddNewtonsoftJson();
foreach (var assembly in typeFinder.AssembliesToScan) mvc.AddApplicationPart(assembly);

var app = builder.Build();
app.MapControllerRoute("backoffice", "umbraco/backoffice/{area:exists}/{controller}/{action}/{id?}");
app.MapControllerRoute("api", "umbraco/{area:exists}/{controller}/{action}/{id?}");
app.MapFallback((HttpRequest request, StandIns standIns) => standIns.Render(request));
app.Run();

public partial class Program
{
}
