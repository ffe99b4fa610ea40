/*
 * Stores site groups in data/sitegroups.json and offers only the generic repository operations.
 */
namespace StatiGen.Core.Repositories;
using StatiGen.Core.Models.Data;
using StatiGen.Core.Services;

public interface ISiteGroupRepository : IRepository<SiteGroup>
{
}

public class SiteGroupRepository : JsonRepository<SiteGroup>, ISiteGroupRepository
{
    public SiteGroupRepository(ISettingsService settingsService) : base(settingsService, "sitegroups")
    {
    }
}
