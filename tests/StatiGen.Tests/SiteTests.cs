/*
 * Checks how sites, site groups and permission sets are stored, and how access is granted to
 * back-office users. The tests create, update and remove records through the shared host. They
 * restart a second host over the same store to show that data persists. They compare what users 1
 * and 2 may do according to their host user groups, and check the user groups and content roots
 * the host's data pickers report.
 */
using System.Net;
using Xunit;
using static StatiGen.Tests.HostFixture;

namespace StatiGen.Tests;

[Collection("host")]
public class SiteTests
{
    private readonly HostFixture _host;

    public SiteTests(HostFixture host)
    {
        _host = host;
    }

    [Fact]
    public async Task SitesAreStoredAndSurviveARestart()
    {
        var site = await _host.CreateSite();
        var id = (int)site["id"]!;
        await _host.Send(HttpMethod.Put, $"Site/Update?id={id}", new { name = "Renamed", siteGroupId = site["siteGroupId"] });
        // A second host over the same store, reached in memory, can only see the rename if it was
        // written to the store.
        using (var restarted = Start(_host.Store))
        {
            var stored = await Read(await _host.Send(HttpMethod.Get, $"Site/GetById?id={id}", client: restarted.CreateClient()));
            Assert.Equal("Renamed", (string)stored["name"]!);
        }
        // A site that was never built shows an empty latestBuilds list.
        Assert.Contains(await _host.Get("Site/GetAll"), x => (int)x["id"]! == id && Flat(x["latestBuilds"]) == "[]");

        await _host.Send(HttpMethod.Delete, $"Site/Remove?id={id}");
        Assert.Equal(HttpStatusCode.NotFound, await _host.Status($"Site/GetById?id={id}"));
    }

    [Fact]
    public async Task SiteGroupsNeedABackOfficeUser()
    {
        var id = (await _host.Post("SiteGroup/Create", new { name = "Shop" }))["id"];
        await _host.Send(HttpMethod.Put, $"SiteGroup/Update?id={id}", new { name = "Store" });
        Assert.Equal("Store", (string)(await _host.Get($"SiteGroup/GetById?id={id}"))["name"]!);
        // Without the user header the back-office controllers answer 401.
        Assert.Equal(HttpStatusCode.Unauthorized, await _host.Status("SiteGroup/GetAll", null));
        // The statigendev route under /umbraco also needs a back-office user.
        Assert.Equal(HttpStatusCode.Unauthorized, (await _host.Send(HttpMethod.Delete, $"/statigendev/SiteGroup/Remove?id={id}", user: null)).StatusCode);
        Assert.Contains(await _host.Get("/statigendev/SiteGroup/GetAll"), x => x["id"]!.Equals(id));

        await _host.Send(HttpMethod.Delete, $"/statigendev/SiteGroup/Remove?id={id}");
        Assert.Equal(HttpStatusCode.NotFound, await _host.Status($"SiteGroup/GetById?id={id}"));
    }

    [Fact]
    public async Task PermissionSetsAreStored()
    {
        var id = (await _host.Post("Permissions/Create", new { usergroupid = 7, managepermissions = true }))["id"];
        await _host.Send(HttpMethod.Put, $"Permissions/Update?id={id}", new { usergroupid = 7, createsitegroup = true });
        var stored = await _host.Get($"Permissions/GetById?id={id}");
        // The update sent only createsitegroup, so managepermissions, set at creation, was stored
        // again as False: an update replaces the whole set.
        Assert.Equal("True False", $"{stored["createsitegroup"]} {stored["managepermissions"]}");
        Assert.Contains(await _host.Get("Permissions/GetAll"), x => x["id"]!.Equals(id));

        await _host.Send(HttpMethod.Delete, $"Permissions/Remove?id={id}");
        Assert.Equal(HttpStatusCode.NotFound, await _host.Status($"Permissions/GetById?id={id}"));
    }

    [Fact]
    public async Task UserGroupsComeFromTheHost()
    {
        // These come from the host's Groups settings, in their listed order.
        Assert.Equal("[{\"id\":1,\"alias\":\"admin\",\"name\":\"Administrators\"},{\"id\":2,\"alias\":\"editor\",\"name\":\"Editors\"}]",
            Flat(await _host.Get("Permissions/GetUserGroups")));
    }

    [Fact]
    public async Task CurrentUserRightsFollowTheUserGroups()
    {
        var site = await _host.CreateSite();
        var (siteId, groupId) = ((string)site["id"]!, (string)site["siteGroupId"]!);
        var admin = await _host.Get("Permissions/GetCurrentUser");
        // User 1 is in the admin group, so every right is true, even on a site and group created
        // just now.
        Assert.Equal("True True True True", $"{admin["active"]} {admin["managepermissions"]} {admin["sites"]![siteId]!["deploy"]} {admin["groups"]![groupId]!["createsite"]}");

        // Grants the editors group (id 2) only build and edit rights on this site.
        await _host.Post("Permissions/Create", new { usergroupid = 2, sites = new Dictionary<string, object> { [siteId] = new { build = true, edit = true } } });
        var editor = await _host.Get("Permissions/GetCurrentUser", "2");
        // User 2 gets just the granted rights: build is true, while deploy, permission management
        // and display of the group stay false.
        Assert.Equal("False True False False", $"{editor["managepermissions"]} {editor["sites"]![siteId]!["build"]} {editor["sites"]![siteId]!["deploy"]} {editor["groups"]![groupId]!["display"]}");
        Assert.Equal(HttpStatusCode.Forbidden, (await _host.Send(HttpMethod.Post, "Permissions/Create", new { usergroupid = 2, managepermissions = true }, "2")).StatusCode);
        // The edit right allows the update, but without a delete right, removing the site is
        // forbidden.
        Assert.Equal(HttpStatusCode.OK, (await _host.Send(HttpMethod.Put, $"Site/Update?id={siteId}", site, "2")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await _host.Send(HttpMethod.Delete, $"Site/Remove?id={siteId}", null, "2")).StatusCode);
    }

    [Fact]
    public async Task SiteRootsAreTheNodesOfTheConfiguredTypes()
    {
        // Each root is listed as "Name (alias)" with its node id.
        Assert.Equal("[{\"name\":\"Home (home)\",\"value\":1001}]", Flat(await _host.Get("Data/GetSiteRoots")));
    }

    [Fact]
    public async Task ContentRootsAreTheNodesWithDomainsOnce()
    {
        // The root with a domain is named by its ancestors' names joined with " / ", and its
        // ancestors are listed by id.
        Assert.Equal("[{\"name\":\"Sites / Home\",\"value\":1001,\"ancestors\":[1000]}]", Flat(await _host.Get("Data/GetContentRoots")));
    }
}
