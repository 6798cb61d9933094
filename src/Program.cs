/*
 * Builds and runs the ASP.NET Core host. Configuration goes to AppConf first. The three backend
 * servers are then started from data paths read from configuration and registered as singletons,
 * followed by caching, the database contexts and MVC. The pipeline runs SignInMiddleware before
 * MapControllers, so each controller request already has its session set up.
 */
using System;
using System.IO;
using CommServeStub;
using ContentStoreStub;
using CVWebLibStandard;
using GALLANIX.WebServer.Middleware;
using GALLANIX.WebServer.Services;
using IndexServerStub;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;

/// <summary>
/// The web server's start: controllers with Newtonsoft JSON, the services and the stand-ins
/// of the servers behind it, the sign-in middleware and the exception filter.
/// </summary>
public partial class Program
{
    public static void Main(string[] args)
    {
        WebApplicationBuilder builder = WebApplication.CreateBuilder(args);

        AppConf.Configure(builder.Configuration);
        // Configured paths are resolved against the build output folder. A missing
        // CommServe:DataFile key gives null, which Path.Combine rejects with an exception.
        string dataFile = Path.Combine(AppContext.BaseDirectory, builder.Configuration["CommServe:DataFile"]);
        builder.Services.AddSingleton(CommServe.Start(dataFile));
        builder.Services.AddSingleton(IndexServer.Start(Path.Combine(AppContext.BaseDirectory, builder.Configuration["IndexServer:DataFile"])));
        // Unlike the two data files above, which use the base directory, the content store folder
        // is resolved against the content root.
        builder.Services.AddSingleton(new ContentStore(Path.Combine(builder.Environment.ContentRootPath, builder.Configuration["ContentStore:Folder"])));

        builder.Services.AddHttpContextAccessor();
        builder.Services.AddMemoryCache();
        builder.Services.AddSingleton<IApplicationCacheService, ApplicationCacheService>();
        builder.Services.AddSingleton<ICVIDAEntityDbContext, CVIDAEntityDbContext>();
        builder.Services.AddSingleton<ICVReportsDbContext, CVReportsDbContext>();
        builder.Services.AddSingleton<ICVClientDbContext, CVClientDbContext>();
        builder.Services.AddSingleton<DriveDbContext>();
        // DriveDbContext implements three interfaces, and these factories return its one instance
        // for each of them, so all three share one object and its CommServe.
        builder.Services.AddSingleton<IShareDBContext>(services => services.GetRequiredService<DriveDbContext>());
        builder.Services.AddSingleton<ICommServeRESTApiDBContext>(services => services.GetRequiredService<DriveDbContext>());
        builder.Services.AddSingleton<IJobManagerDbContext>(services => services.GetRequiredService<DriveDbContext>());
        builder.Services.AddControllers(options =>
            {
                options.Filters.Add(new CVExceptionFilter());
                // Nothing binds from a form; a form provider would read up an upload's bytes.
                options.ValueProviderFactories.RemoveType<FormValueProviderFactory>();
                options.ValueProviderFactories.RemoveType<JQueryFormValueProviderFactory>();
                options.ValueProviderFactories.RemoveType<FormFileValueProviderFactory>();
            })
            .AddNewtonsoftJson(options => options.SerializerSettings.NullValueHandling = NullValueHandling.Ignore);

        WebApplication app = builder.Build();
        app.UseMiddleware<SignInMiddleware>();
        app.MapControllers();
        app.Run();
    }
}
