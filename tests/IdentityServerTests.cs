/*
 * Tests the identity server end to end and in parts. Server tests write a fresh self-signed
 * certificate and an appsettings.json beside the test assembly, then either build the web host in
 * process or start the server program as a child process, and talk to it over HTTPS. Other tests
 * drive the hosting settings, the secret parser and the secret validator directly at their edges.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Brimerel.IXVERIO.Authentication.KeyVerification;
using Brimerel.IXVERIO.Communications.Helpers;
using Brimerel.IXVERIO.Communications.Helpers.Exceptions;
using Brimerel.IXVERIO.Communications.Hosting;
using Brimerel.IXVERIO.IdentityServer;
using Brimerel.IXVERIO.Infrastructure.Logging.Implementation;
using IdentityServer4.Configuration;
using IdentityServer4.Models;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Xunit;

namespace Brimerel.IXVERIO.Tests
{
    // Tests that write the appsettings.json beside the entry assembly run one at a time.
    [Collection("appsettings.json")]
    public class IdentityServerTests
    {
        /// <summary>
        /// The key written into the server settings; the configured client's secret is its hash, so
        /// only this value earns a token.
        /// </summary>
        private const string ApiKey = "test-api-key";

        // Writes a new certificate and the settings the server reads, and returns the port.
        private static int WriteServerSettings()
        {
            // The certificate is valid from a day before to a day after now, which covers the run,
            // and its PFX password matches the CertificatePassword written below.
            using (var rsa = RSA.Create(2048))
            {
                var request = new CertificateRequest("CN=localhost", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                var certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
                File.WriteAllBytes(Path.Combine(AppContext.BaseDirectory, "test-identity.pfx"), certificate.Export(X509ContentType.Pfx, "pass"));
            }

            // Binding to port 0 lets the system pick a free port; the listener is stopped at once
            // so the server can bind that port next.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // IdentityPort, CertificateFile and CertificatePassword feed HostingUtilities and
            // IdentityServer:ApiKey feeds the client secret; the Identity file prefix matches the
            // log file name the discovery test reads.
            File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "appsettings.json"),
                "{\"LoggingOption\":{\"Level\":\"Information\",\"FilePrefix\":\"Identity\"}," +
                $"\"Hosting\":{{\"IdentityPort\":{port},\"CertificateFile\":\"test-identity.pfx\",\"CertificatePassword\":\"pass\"}}," +
                $"\"IdentityServer\":{{\"ApiKey\":\"{ApiKey}\"}}}}");
            return port;
        }

        private static HttpClient CreateClient(int port)
        {
            // The certificate is self-signed, so the callback accepts any server certificate for
            // these local requests.
            var handler = new HttpClientHandler { ServerCertificateCustomValidationCallback = (message, certificate, chain, errors) => true };
            return new HttpClient(handler) { BaseAddress = new Uri($"https://localhost:{port}/") };
        }

        private static async Task<string> RequestToken(HttpClient client, string secret)
        {
            // A client-credentials token request posted as a form, which is the body the custom
            // parser reads; the raw response text is returned for success and error alike.
            var response = await client.PostAsync("connect/token", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["grant_type"] = "client_credentials",
                ["client_id"] = Constants.CommunicationClientID,
                ["client_secret"] = secret
            }));
            return await response.Content.ReadAsStringAsync();
        }

        [Fact]
        public async Task IssuesTokenForTheConfiguredKeyOnly()
        {
            var port = WriteServerSettings();
            using (var host = Program.CreateWebHostBuilder(new string[0]).Build())
            using (var client = CreateClient(port))
            {
                // StartAsync must finish before any request is sent, and StopAsync in finally
                // releases the port even when an assertion fails.
                await host.StartAsync();
                try
                {
                    Assert.Contains("access_token", await RequestToken(client, ApiKey));
                    Assert.Contains("invalid_client", await RequestToken(client, "wrong-key"));
                    Assert.Contains("invalid_client", await RequestToken(client, new string('k', 1001)));

                    // A CORS preflight from another origin: the answer must allow any origin and
                    // must not allow credentials.
                    var preflight = new HttpRequestMessage(HttpMethod.Options, "connect/token");
                    preflight.Headers.Add("Origin", "https://elsewhere.example");
                    preflight.Headers.Add("Access-Control-Request-Method", "POST");
                    var cors = await client.SendAsync(preflight);
                    Assert.Equal("*", cors.Headers.GetValues("Access-Control-Allow-Origin").Single());
                    Assert.False(cors.Headers.Contains("Access-Control-Allow-Credentials"));
                }
                finally
                {
                    await host.StopAsync();
                }
            }
        }

        [Theory]
        [InlineData("Running as standalone", "--standalone", "--noverbose")]
        [InlineData("Running as Service")]
        public async Task ProgramServesDiscoveryAndLogs(string expectedLine, params string[] args)
        {
            var port = WriteServerSettings();
            // The server appends to a dated log file that may already hold earlier runs, so its
            // current length is noted and only text written after it is searched.
            var logFile = Path.Combine(LogUtilities.GetLogFolderPath("IxverioLogs"), $"Identity_{DateTime.Now:yyyyMMdd}.txt");
            var logLength = File.Exists(logFile) ? new FileInfo(logFile).Length : 0;
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Brimerel.IXVERIO.IdentityServer.dll"));
            foreach (var arg in args)
            {
                start.ArgumentList.Add(arg);
            }
            using (var process = Process.Start(start))
            using (var client = CreateClient(port))
            {
                // Output is read in the background from the start, so the child's output pipe
                // keeps draining while the loop polls.
                var output = process.StandardOutput.ReadToEndAsync();
                try
                {
                    string discovery = null;
                    // Up to 100 attempts, waiting 200 ms after each connection failure, give the
                    // process some 20 seconds or more to start listening.
                    for (var attempt = 0; attempt < 100 && discovery == null; attempt++)
                    {
                        try
                        {
                            discovery = await client.GetStringAsync(".well-known/openid-configuration");
                        }
                        catch (HttpRequestException)
                        {
                            await Task.Delay(200);
                        }
                    }

                    Assert.Contains("token_endpoint", discovery);
                }
                finally
                {
                    // The process is killed, then waited for, so nothing more is written while the
                    // log is read.
                    process.Kill();
                    process.WaitForExit();
                }

                using (var reader = new StreamReader(new FileStream(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    reader.BaseStream.Seek(logLength, SeekOrigin.Begin);
                    Assert.Contains(expectedLine, reader.ReadToEnd());
                }

                // Only the run given switches should echo the mode line to the console; the run
                // without arguments writes it to the log alone.
                Assert.Equal(args.Length > 0, (await output).Contains(expectedLine));
            }
        }

        [Fact]
        public void HostingSettingsHaveDefaultsAndNameAMissingCertificate()
        {
            var args = new[] { "--urls", "https://localhost:1", "--standalone", "--noverbose" };
            HostingUtilities.ParseArgsForStandalone(ref args, out var standAlone, out var noVerbose);
            // These settings hold no IdentityPort, so the port falls back to the default, and the
            // named certificate file does not exist.
            File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "appsettings.json"), "{\"Hosting\":{\"CertificateFile\":\"missing.pfx\"}}");

            Assert.True(standAlone && noVerbose);
            Assert.Equal(new[] { "--urls", "https://localhost:1" }, args);
            Assert.Equal(HostingUtilities.DefaultIdentityPort, HostingUtilities.GetIdentityPort);
            // The thrown message names the missing file, since GetX509Certificate2 wraps the load
            // error with the resolved path.
            Assert.Contains("missing.pfx", Assert.Throws<IxverioCertificateException>(() => HostingUtilities.GetX509Certificate2()).Message);
        }

        [Fact]
        public async Task ParserReadsFormBodiesWithinTheLengthLimits()
        {
            var options = new IdentityServerOptions();
            // Setting the limits here gives exact edges: a 200-character id and a 1000-character
            // secret pass, a 201-character id does not.
            options.InputLengthRestrictions.ClientId = 200;
            options.InputLengthRestrictions.ClientSecret = 1000;
            var parser = new IXVERIOSecretParser(options);

            Task<ParsedSecret> Parse(string contentType, string body)
            {
                var context = new DefaultHttpContext();
                context.Request.ContentType = contentType;
                context.Request.Body = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(body));
                return parser.ParseAsync(context);
            }

            const string form = "application/x-www-form-urlencoded";
            var parsed = await Parse(form, $"client_id={new string('i', 200)}&client_secret={new string('s', 1000)}");
            Assert.Equal(Constants.CommunicationRequestType, parsed.Type);
            Assert.Equal(new string('s', 1000), parsed.Credential);
            Assert.Null(await Parse(form, $"client_id={new string('i', 201)}&client_secret=key"));
            // A body without client_id and a JSON body both yield null, since the parser needs a
            // form with a non-blank id.
            Assert.Null(await Parse(form, "client_secret=key"));
            Assert.Null(await Parse("application/json", "{\"client_id\":\"id\"}"));
        }

        [Fact]
        public async Task ValidatorAcceptsOnlyTheCommunicationType()
        {
            var validator = new IXVERIOSecretValidator();
            var hash = Utilities.HashString(ApiKey);
            var secret = new Secret(hash) { Type = Constants.CommunicationRequestType };
            var parsed = new ParsedSecret { Id = "id", Credential = ApiKey, Type = Constants.CommunicationRequestType };

            Assert.True((await validator.ValidateAsync(new[] { secret }, parsed)).Success);
            // A stored secret without the communication type is ignored even when its hash
            // matches, and so is a parsed secret of another type.
            Assert.False((await validator.ValidateAsync(new[] { new Secret(hash) }, parsed)).Success);
            parsed.Type = "SharedSecret";
            Assert.False((await validator.ValidateAsync(new[] { secret }, parsed)).Success);
        }
    }
}
