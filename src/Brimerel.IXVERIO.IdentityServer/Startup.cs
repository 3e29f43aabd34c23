/*
 * Builds the service container and the request pipeline for the identity host, and hands the
 * identity-specific parts to the injected IStartupConfigService. That service runs
 * ConfigureEnvironment in the constructor, ConfigureService after MVC and CORS are registered, and
 * Configure after the CORS middleware but before static files, HTTPS redirection and MVC.
 * Exception handling comes first in the pipeline, so it wraps every later step.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Brimerel.IXVERIO.Communications.Hosting;

namespace Brimerel.IXVERIO.IdentityServer
{
    public class Startup
    {
        ILogger<Startup> _logger;
        public Startup(IStartupConfigService configurationService, IHostingEnvironment environment, ILogger<Startup> logger)
        {
            ConfigurationService = configurationService;
            HostingEnvironment = environment;
            ConfigurationService.ConfigureEnvironment(HostingEnvironment);
            _logger = logger;
        }

        public IStartupConfigService ConfigurationService { get; }

        public IHostingEnvironment HostingEnvironment { get; }

        public void ConfigureServices(IServiceCollection services)
        {
            // Endpoint routing is turned off so that the classic UseMvc routing at the end of
            // Configure works.
            services.AddMvc(options => options.EnableEndpointRouting = false)
                .SetCompatibilityVersion(Microsoft.AspNetCore.Mvc.CompatibilityVersion.Version_2_1);

            services.AddCors(options =>
            {
                // The policy allows any origin, method and header, and its name must match the
                // UseCors call.
                options.AddPolicy("CorsPolicy",
                    builder => builder.AllowAnyOrigin()
                    .AllowAnyMethod()
                    .AllowAnyHeader());
            });

            ConfigurationService.ConfigureService(services);
        }

        public void Configure(IApplicationBuilder app, IHostingEnvironment env)
        {
            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }
            else
            {
                // Outside development, clients get only a fixed 500 text and never the exception
                // details.
                app.UseExceptionHandler(appBuilder =>
                {
                    appBuilder.Run(async context =>
                    {
                        context.Response.StatusCode = StatusCodes.Status500InternalServerError;
                        await context.Response.WriteAsync("Unexpected error from service!");
                    });
                });
                app.UseHsts();
            }

            app.UseCors("CorsPolicy");

            // Middleware that this service adds to app runs after CORS and before static files and
            // MVC.
            ConfigurationService.Configure(app, env);
            app.UseStaticFiles();
            app.UseHttpsRedirection();
            app.UseMvc();
        }
    }
}
