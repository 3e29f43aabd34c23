/*
 * Wires IdentityServer4 into the ASP.NET Core host through the startup hooks: ConfigureService
 * registers services and Configure adds the middleware, so registration must come first.
 * ConfigureService requires HTTPS for MVC and builds IdentityServer with in-memory API resources
 * and clients, a signing certificate and a singleton JWS token authenticator.
 * AddIdentityServerCustom runs the standard registration, then removes every secret parser and
 * validator it added, leaving only the custom ones chained afterwards.
 */
namespace Brimerel.IXVERIO.IdentityServerHelpers
{
    using Microsoft.AspNetCore.Builder;
    using Microsoft.AspNetCore.Hosting;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.Extensions.Configuration;
    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.Extensions.Logging;
    using System;
    using System.Collections.Generic;
    using Brimerel.IXVERIO.Authentication.KeyVerification;
    using Brimerel.IXVERIO.Communications.Hosting;

    public class IdentityServerStartupConfigurationService : IStartupConfigService
    {
        /// <summary>
        /// Caps ClientId input length; ClientSecret gets its own larger limit of 1000.
        /// </summary>
        private const int InputLengthRestrictions = 200;
        private readonly ILogger<IdentityServerStartupConfigurationService> _logger;

        public IdentityServerStartupConfigurationService(ILogger<IdentityServerStartupConfigurationService> logger)
        {
            this._logger = logger;
        }

        public void Configure(Microsoft.AspNetCore.Builder.IApplicationBuilder app, Microsoft.AspNetCore.Hosting.IHostingEnvironment env)
        {
            app.UseIdentityServer();
            this._logger.LogInformation("Configure Identity Server");
        }

        public void ConfigureEnvironment(IHostingEnvironment env)
        {
            this._logger.LogInformation("Setting Identity Server environment to " + env.EnvironmentName);
        }

        public void ConfigureService(IServiceCollection services)
        {
            services.Configure<MvcOptions>(options =>
            {
                // As a global filter, every MVC action redirects or rejects plain HTTP requests.
                options.Filters.Add(new RequireHttpsAttribute());
            });

            // The defaults are stripped inside AddIdentityServerCustom before the chained calls
            // register IXVERIOSecretParser and IXVERIOSecretValidator, so only these two survive.
            this.AddIdentityServerCustom(services, options =>
                {
                    options.InputLengthRestrictions.ClientSecret = 1000;
                    options.InputLengthRestrictions.ClientId = InputLengthRestrictions;
                })
                .AddInMemoryApiResources(Config.GetApiResources()).AddInMemoryClients(Config.GetClients())
                .AddSecretParser<IXVERIOSecretParser>().AddSecretValidator<IXVERIOSecretValidator>().AddSigningCredential(HostingUtilities.GetX509Certificate2());

            // Registered as a singleton, so one instance is shared by all consumers.
            services.AddSingleton<IJWSTokenAuthentication, JWSTokenAuthentication>();

            _logger.LogInformation("Configuring Services for Identiy Server");
        }

        private IIdentityServerBuilder AddIdentityServerCustom(IServiceCollection services,
            Action<IdentityServer4.Configuration.IdentityServerOptions> setupAction)
        {
            //  Use defalt settings to achievce all the behind scene configurations
            var builder = services.AddIdentityServer(setupAction);

            //  remove any existing validators/parse to all for custom parsing/valiation. otherwise i twill use base64 parseer and shared secret validation

            var srvColl = builder.Services;

            // Matches are collected first because removing from the collection inside the foreach
            // would invalidate its enumerator.
            var secretParsersAndValidators = new List<ServiceDescriptor>();

            foreach (var item in srvColl)
            {
                // Matching is by service type only, so every implementation registered for either
                // interface is dropped.
                if (item.ServiceType == typeof(IdentityServer4.Validation.ISecretParser) ||
                    item.ServiceType == typeof(IdentityServer4.Validation.ISecretValidator))
                {
                    secretParsersAndValidators.Add(item);
                }
            }

            foreach (var item in secretParsersAndValidators)
            {
                srvColl.Remove(item);
            }

            // The builder is returned so callers can chain custom parsers and validators after the
            // removal.
            return builder;
        }
    }
}
