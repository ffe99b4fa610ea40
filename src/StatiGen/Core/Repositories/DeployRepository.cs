/*
 * Stores deploy rows in data/deploys.json; GetBySite reads them all and keeps the given site's
 * rows in stored order.
 */
namespace StatiGen.Core.Repositories;
using StatiGen.Core.Models.Data;
using StatiGen.Core.Services;

public interface IDeployRepository : IRepository<Deploy>
{
    IEnumerable<Deploy> GetBySite(int siteId);
}

public class DeployRepository : JsonRepository<Deploy>, IDeployRepository
{
    public DeployRepository(ISettingsService settingsService) : base(settingsService, "deploys")
    {
    }

    public IEnumerable<Deploy> GetBySite(int siteId) => GetAll().Where(x => x.SiteId == siteId);
}
