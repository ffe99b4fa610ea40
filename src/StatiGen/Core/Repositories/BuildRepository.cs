/*
 * Stores build rows in data/builds.json with lookups by site; GetLatestBySite picks the row with
 * the newest Created, and gives null when the site has no builds.
 */
namespace StatiGen.Core.Repositories;
using StatiGen.Core.Models.Data;
using StatiGen.Core.Services;

public interface IBuildRepository : IRepository<Build>
{
    IEnumerable<Build> GetBySite(int siteId);
    Build? GetLatestBySite(int siteId);
}

public class BuildRepository : JsonRepository<Build>, IBuildRepository
{
    public BuildRepository(ISettingsService settingsService) : base(settingsService, "builds")
    {
    }

    public IEnumerable<Build> GetBySite(int siteId) => GetAll().Where(x => x.SiteId == siteId);

    public Build? GetLatestBySite(int siteId) => GetBySite(siteId).MaxBy(x => x.Created);
}
