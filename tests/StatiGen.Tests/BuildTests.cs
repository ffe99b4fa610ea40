/*
 * Runs the plug-in's build API end to end against the shared host. It checks the picker lists of
 * registered builders, transformers, post-build actions and deployers. It runs builds of sample
 * sites and reads the files they write under each site's store folder. It also checks how a failed
 * build is reported, how build logs are paged, and what the audit log and dashboard show. Tests
 * that build create their own site group and site first.
 */
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;
using static StatiGen.Tests.HostFixture;

namespace StatiGen.Tests;

/// <summary>
/// All classes in the "host" collection share one HostFixture, and xUnit runs them one at a time,
/// so audit-log counts and newest entries are not interleaved with other tests.
/// </summary>
[Collection("host")]
public class BuildTests
{
    private readonly HostFixture _host;

    public BuildTests(HostFixture host)
    {
        _host = host;
    }

    [Fact]
    public async Task PickersListTheRegisteredItems()
    {
        // Each picker is expected to hold exactly one registered item, identified by the fixture's
        // constants.
        Assert.Equal($"[{{\"name\":\"HTML\",\"value\":\"{HtmlBuilder}\"}}]", Flat(await _host.Get("Data/GetBuilders")));
        Assert.Equal($"[{{\"name\":\"Minify HTML\",\"forBuilders\":[\"{HtmlBuilder}\"],\"value\":\"{Minify}\"}}]", Flat(await _host.Get("Data/GetTransformers")));
        Assert.Equal($"[{{\"name\":\"Sitemap\",\"value\":\"{Sitemap}\"}}]", Flat(await _host.Get("Data/GetPostBuildActions")));
        Assert.Equal($"[{{\"name\":\"Folder\",\"value\":\"{Folder}\",\"optionListMandatory\":[\"path\"],\"optionListOptional\":[]}}]", Flat(await _host.Get("Data/GetDeployers")));
    }

    [Fact]
    public async Task BuildWritesEachPageMinifiedAndTheSitemap()
    {
        var site = await _host.CreateSite();
        Assert.Equal("Completed", (string)(await _host.Build(site))["build"]!["status"]!);
        Assert.StartsWith("<html><head><title>Team</title></head><body><h1>Team</h1><ul></ul>", File.ReadAllText(_host.SitePath(site, "about/team/index.html")));
        Assert.True(File.Exists(_host.SitePath(site, "index.html")) && File.Exists(_host.SitePath(site, "contact/index.html")));
        // The sitemap uses absolute URLs from the host's domain, which is the fixture's own
        // Kestrel address.
        Assert.Contains("<loc>http://127.0.0.1:5080/about/</loc>", File.ReadAllText(_host.SitePath(site, "sitemap.xml")));
    }

    [Fact]
    public async Task BuildWithoutTransformersOrActionsReplacesThePreviousBuild()
    {
        var site = await _host.CreateSite();
        await _host.Build(site);
        // The update names only the group, root 1002 and the builder, so the second build runs
        // with no transformers, post-build actions or deployer.
        await _host.Send(HttpMethod.Put, $"Site/Update?id={site["id"]}", new { siteGroupId = site["siteGroupId"], rootNodeId = 1002, builder = HtmlBuilder });
        await _host.Build(site);
        var files = Directory.GetFiles(_host.SitePath(site), "*", SearchOption.AllDirectories).Select(x => Path.GetRelativePath(_host.SitePath(site), x));
        // Only the two pages under node 1002 remain, so the second build removed the earlier
        // index.html, contact page and sitemap.
        Assert.Equal(new[] { "about/index.html", "about/team/index.html" }, files.Order());
        Assert.Contains("</title></head>\n", File.ReadAllText(_host.SitePath(site, "about/index.html")));
    }

    [Fact]
    public async Task UnknownSiteBuildsNothing()
    {
        var count = (await _host.Get("AuditLog/GetLogs"))["pagination"]!["count"];
        await _host.Post("Build/BuildSite?siteId=999");
        Assert.Equal(count, (await _host.Get("AuditLog/GetLogs"))["pagination"]!["count"]);
        // A site that was never built has no latest build logs, so the lookup answers 404.
        Assert.Equal(HttpStatusCode.NotFound, await _host.Status($"Build/GetLatestBuildLogs?siteId={(await _host.CreateSite())["id"]}"));
    }

    [Theory]
    [InlineData(5555, HtmlBuilder, "Node 5555 is not published")]
    [InlineData(1001, Minify, $"Builder {Minify} is not registered")]
    public async Task BuildThatCannotFinishFails(int rootNodeId, string builder, string reason)
    {
        var result = await _host.Build(await _host.CreateSite(new { rootNodeId, builder }));
        // The build status and the first log message together give the reason.
        Assert.Equal($"Failed {reason}", $"{result["build"]!["status"]} {result["logs"]![0]!["message"]}");
    }

    [Fact]
    public async Task BuildLogsArePaged()
    {
        var site = await _host.CreateSite();
        var logs = $"Build/GetBuildLogs?siteId={site["id"]}&buildId={(await _host.Build(site))["build"]!["id"]}";
        var all = await _host.Get(logs);
        // A full build of the sample site writes five log entries.
        Assert.Equal("5 5", $"{all["logs"]!.Count()} {all["pagination"]!["count"]}");
        var first = await _host.Get(logs + "&page=0&pageSize=2");
        // Page 0 is reported as page 1 and returns the first two entries.
        Assert.Equal(1, (int)first["pagination"]!["page"]!);
        Assert.Equal(Flat(new JArray(all["logs"]!.Take(2))), Flat(first["logs"]));
        // Page 3 with size 2 would hold entries 5 and 6, but only the fifth exists, hence Skip(4).
        Assert.Equal(Flat(new JArray(all["logs"]!.Skip(4))), Flat((await _host.Get(logs + "&page=3&pageSize=2"))["logs"]));
        Assert.Equal(HttpStatusCode.NotFound, await _host.Status("Build/GetBuildLogs?siteId=1&buildId=999"));
    }

    [Fact]
    public async Task BuildsShowInTheAuditLogAndOnTheDashboard()
    {
        var site = await _host.CreateSite();
        var buildId = (await _host.Build(site))["build"]!["id"];
        var log = (await _host.Get("AuditLog/GetLogs?page=0&pageSize=1"))["data"]![0]!;
        // User 1 is the Admin user from the host settings.
        Assert.Equal($"Build {buildId} Admin admin@example.com Site", $"{log["action"]} {log["actionId"]} {log["userName"]} {log["userEmail"]} {log["siteName"]}");
        var dashboard = (await _host.Get("Site/GetAll")).Single(x => x["id"]!.Equals(site["id"]));
        Assert.Equal($"[{buildId}]", Flat(new JArray(dashboard["latestBuilds"]!.Select(x => x["id"]))));
    }
}
