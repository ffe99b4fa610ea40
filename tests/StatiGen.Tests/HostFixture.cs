/*
 * Starts the plug-in's host program once for every test class in the "host" collection. It listens
 * on a real Kestrel port, over a temporary store of its own. Helpers send back-office requests as
 * a chosen user and parse the JSON replies. They also create sites with default settings, start
 * builds and deploys, and poll until the work is no longer running. Dispose stops the host and
 * then deletes the store.
 */
using System.Net;
using System.Text;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace StatiGen.Tests;

/// <summary>
/// Makes xUnit create one HostFixture before the first "host" class runs and dispose it after the
/// last.
/// </summary>
[CollectionDefinition("host")]
public class HostCollection : ICollectionFixture<HostFixture>
{
}

/// <summary>
/// The host program, listening on its front-end address, over a store of its own.
/// </summary>
public class HostFixture : IDisposable
{
    /// <summary>
    /// The ids the plug-in's registered builder, transformer, post-build action and deployer are
    /// expected to have in the picker lists.
    /// </summary>
    public const string HtmlBuilder = "5d1f3c52-6f0e-4b8e-9a43-2b7c1e0a9d11";
    public const string Minify = "8a2e6b4d-1c3f-4e5a-b7d9-0f1e2d3c4b5a";
    public const string Sitemap = "c4b7a1e2-9d3f-4a6b-8e5c-7f2d1a0b3c9e";
    public const string Folder = "e1d2c3b4-a5f6-4789-9abc-def012345678";

    /// <summary>
    /// A fresh folder per run keeps stored sites from earlier runs out of the tests.
    /// </summary>
    public readonly string Store = Path.Combine(Path.GetTempPath(), "statigen-" + Guid.NewGuid());
    /// <summary>
    /// Requests go to the real Kestrel listener, at the address the sitemap test expects in its
    /// URLs.
    /// </summary>
    private readonly HttpClient _client = new() { BaseAddress = new Uri("http://127.0.0.1:5080/") };
    private readonly WebApplicationFactory<Program> _factory;

    public HostFixture()
    {
        _factory = Start(Store);
        // UseKestrel has to come before StartServer so that _client can reach the host over a real
        // socket.
        _factory.UseKestrel(5080);
        _factory.StartServer();
    }

    /// <summary>
    /// Static so that a second host can be started over the same store, as the restart test does.
    /// </summary>
    public static WebApplicationFactory<Program> Start(string store) =>
        new WebApplicationFactory<Program>().WithWebHostBuilder(builder => builder.ConfigureAppConfiguration(config =>
            config.AddInMemoryCollection(new Dictionary<string, string?> { ["StatiGen:StorePath"] = store })));

    public static string Flat(JToken? token) => token!.ToString(Formatting.None);

    /// <summary>
    /// Calls /umbraco/backoffice/statigen/{path} (or /umbraco/{path} from "/"), as the given back-office user.
    /// </summary>
    public async Task<HttpResponseMessage> Send(HttpMethod method, string path, object? body = null, string? user = "1", HttpClient? client = null)
    {
        // "Site/GetAll" becomes umbraco/backoffice/statigen/Site/GetAll, while
        // "/statigendev/SiteGroup/GetAll" becomes umbraco/statigendev/SiteGroup/GetAll.
        var request = new HttpRequestMessage(method, "umbraco/" + (path.StartsWith('/') ? path[1..] : "backoffice/statigen/" + path));
        // A null user sends no header, which leaves the host without a current user.
        if (user != null) request.Headers.Add("X-Umbraco-User", user);
        if (body != null) request.Content = new StringContent(Flat(JToken.FromObject(body)), Encoding.UTF8, "application/json");
        return await (client ?? _client).SendAsync(request);
    }

    public async Task<HttpStatusCode> Status(string path, string? user = "1") => (await Send(HttpMethod.Get, path, null, user)).StatusCode;

    public async Task<JToken> Get(string path, string? user = "1") => await Read(await Send(HttpMethod.Get, path, null, user));

    public async Task<JToken> Post(string path, object? body = null) => await Read(await Send(HttpMethod.Post, path, body));

    public static async Task<JToken> Read(HttpResponseMessage response)
    {
        var text = await response.Content.ReadAsStringAsync();
        // Only bodies that start with { or [ are parsed; any other text, including an empty body,
        // becomes a string token.
        return text.StartsWith('{') || text.StartsWith('[') ? JToken.Parse(text) : text;
    }

    /// <summary>
    /// A new site group with a site on the sample home node that uses every item; returns the site.
    /// </summary>
    public async Task<JToken> CreateSite(object? site = null, string groupName = "Group")
    {
        var data = JObject.FromObject(new
        {
            name = "Site",
            siteGroupId = (await Post("SiteGroup/Create", new { name = groupName }))["id"],
            rootNodeId = 1001,
            builder = HtmlBuilder,
            transformers = new[] { Minify },
            postBuildActions = new[] { Sitemap },
            deployer = Folder,
            deployerOptions = new { path = Path.Combine(Store, "out-" + Guid.NewGuid()) },
        });
        // Caller properties override the defaults, and nested objects merge key by key, so
        // deployerOptions with an empty path replaces only the path.
        data.Merge(JObject.FromObject(site ?? new { }));
        return await Post("Site/Create", data);
    }

    public async Task<JToken> Build(JToken site)
    {
        await Post($"Build/BuildSite?siteId={site["id"]}");
        // Builds run in the background, so the result comes from polling the latest build logs.
        return await WaitFor($"Build/GetLatestBuildLogs?siteId={site["id"]}", "build");
    }

    public async Task<JToken> Deploy(JToken site, string action)
    {
        var started = await Post($"Deploy/{action}?siteId={site["id"]}");
        // The deploy answers "started" with its id before the work is done.
        Assert.Equal("started", (string)started["status"]!);
        return await WaitFor($"Deploy/GetDeploymentStatus?siteId={site["id"]}&deployId={started["deployId"]}", "deploy");
    }

    private async Task<JToken> WaitFor(string path, string key)
    {
        for (var i = 0; ; i++)
        {
            var result = await Get(path);
            // Polling stops after 101 requests, about 10 seconds, and then returns the last result
            // even if it is still Running, so an assertion fails instead of the test hanging.
            if ((string?)result[key]!["status"] != "Running" || i == 100) return result;
            await Task.Delay(100);
        }
    }

    /// <summary>
    /// Build output lives at Store/{siteGroupId}/sites/{siteId}/{path}.
    /// </summary>
    public string SitePath(JToken site, string path = "") => Path.Combine(Store, (string)site["siteGroupId"]!, "sites", (string)site["id"]!, path);

    public void Dispose()
    {
        // The host is stopped first, so nothing is writing into the store when it is deleted.
        _factory.Dispose();
        Directory.Delete(Store, true);
    }
}
