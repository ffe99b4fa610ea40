/*
 * Stores site configurations in data/sites.json and offers only the generic repository operations.
 */
namespace StatiGen.Core.Repositories;
using StatiGen.Core.Models.Data;
using StatiGen.Core.Services;

public interface ISiteRepository : IRepository<Site>
{
}

public class SiteRepository : JsonRepository<Site>, ISiteRepository
{
    public SiteRepository(ISettingsService settingsService) : base(settingsService, "sites")
    {
    }
}
