/*
 * Exercises deployment of built sites through the shared host. Each scenario creates and builds a
 * site, then deploys it with DeployChanges or DeployAll and compares the reported files with the
 * build output. It also covers deploys that fail to start, deploy status and log lookups,
 * audit-log and dashboard entries, and the tools that list and delete a site group's combined
 * files.
 */
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace StatiGen.Tests;

[Collection("host")]
public class DeployTests
{
    /// <summary>
    /// The five files a full build of node 1001 with the sitemap action writes, sorted to match the
    /// Order() calls below.
    /// </summary>
    private static readonly string[] AllFiles = { "about/index.html", "about/team/index.html", "contact/index.html", "index.html", "sitemap.xml" };
    private readonly HostFixture _host;

    public DeployTests(HostFixture host)
    {
        _host = host;
    }

    private async Task<JToken> BuiltSite(string groupName = "Group")
    {
        var site = await _host.CreateSite(null, groupName);
        await _host.Build(site);
        return site;
    }

    /// <summary>
    /// Strips the "Deployed " prefix from each log message, which leaves the sorted file paths that
    /// were deployed.
    /// </summary>
    private async Task<string[]> Deployed(JToken site, string action) =>
        (await _host.Deploy(site, action))["logs"]!.Select(x => ((string)x["message"]!).Replace("Deployed ", "")).Order().ToArray();

    private async Task<JToken> Changes(JToken site) => (await _host.Get($"Deploy/GetDeploymentConfirmInfo?siteId={site["id"]}"))["changes"]!;

    [Fact]
    public async Task ChangesAreDeployedOnceIntoTheDeployersFolder()
    {
        var site = await BuiltSite();
        // A site that was never built has nothing to deploy.
        Assert.Empty(await Changes(await _host.CreateSite()));
        Assert.Equal(AllFiles, (await Changes(site)).Select(x => (string)x!).Order());
        Assert.Equal(AllFiles, await Deployed(site, "DeployChanges"));
        // The Folder deployer copies into the path that CreateSite put in deployerOptions.
        var folder = (string)site["deployerOptions"]!["path"]!;
        Assert.Equal(File.ReadAllText(_host.SitePath(site, "about/index.html")), File.ReadAllText(Path.Combine(folder, "about/index.html")));
        // After a deploy, nothing counts as changed, so DeployChanges sends no files, while
        // DeployAll sends all five again.
        Assert.Empty(await Changes(site));
        Assert.Empty(await Deployed(site, "DeployChanges"));
        Assert.Equal(AllFiles, await Deployed(site, "DeployAll"));
        Assert.Equal(HttpStatusCode.NotFound, await _host.Status("Deploy/GetDeploymentConfirmInfo?siteId=999"));
    }

    [Theory]
    [InlineData("", "DeployChanges")]
    [InlineData(HostFixture.Minify, "DeployAll")]
    public async Task DeployThatCannotStartFails(string deployer, string action)
    {
        // One case keeps the Folder deployer but merges in an empty path; the other uses Minify's
        // id, which is not a deployer.
        var site = await _host.CreateSite(deployer == "" ? new { deployerOptions = new { path = "" } } : new { deployer });
        Assert.Equal("Deploy Failed", (string)(await _host.Post($"Deploy/{action}?siteId={site["id"]}"))["detail"]!);
    }

    [Fact]
    public async Task DeployStatusAndLogsShowInTheAuditLogAndOnTheDashboard()
    {
        var site = await BuiltSite();
        var deploy = await _host.Deploy(site, "DeployAll");
        var deployId = deploy["deploy"]!["id"];
        Assert.Equal("Completed", (string)deploy["deploy"]!["status"]!);
        Assert.Equal(5, (await _host.Get($"Deploy/GetLatestDeploymentLogs?siteId={site["id"]}&deployId={deployId}")).Count());
        // An unknown deploy id gives an empty log list, while the status lookup answers 404.
        Assert.Empty(await _host.Get($"Deploy/GetLatestDeploymentLogs?siteId={site["id"]}&deployId=999"));
        Assert.Equal(HttpStatusCode.NotFound, await _host.Status($"Deploy/GetDeploymentStatus?siteId={site["id"]}&deployId=999"));

        var log = (await _host.Get("AuditLog/GetLogs?pageSize=1"))["data"]![0]!;
        Assert.Equal($"Deploy {deployId}", $"{log["action"]} {log["actionId"]}");
        var dashboard = (await _host.Get("Site/GetAll")).Single(x => x["id"]!.Equals(site["id"]));
        Assert.Equal(deployId, dashboard["latestDeployments"]!.Single()["id"]);
    }

    [Fact]
    public async Task ToolsListAndDeleteTheCombinedFiles()
    {
        var site = await BuiltSite("Tools");
        await _host.Deploy(site, "DeployChanges");
        var files = await _host.Get("Tools/ListFiles?showFiles=true");
        // The few small files of one site report as 0MB.
        Assert.Equal("0MB", (string)files["Tools Combined Size: "]!);
        Assert.Contains("combined/about/team/index.html", files["Tools FileList: "]!.Select(x => (string)x!));

        var combined = Path.Combine(_host.Store, (string)site["siteGroupId"]!, "combined");
        // Without commit, the response maps each combined file to a dry-run result and the file is
        // left in place.
        Assert.Equal("(Dry Run) Deleted", (string)(await _host.Get("Tools/DeleteCombinedFiles"))[Path.Combine(combined, "index.html")]!);
        Assert.True(File.Exists(Path.Combine(combined, "index.html")));
        await _host.Get("Tools/DeleteCombinedFiles?commit=true");
        Assert.False(Directory.Exists(combined));
        // Once the combined files are gone, every file counts as changed again.
        Assert.Equal(AllFiles, await Deployed(site, "DeployChanges"));
    }
}
