/*
 * Stores deploy log lines in data/deploylogs.json; GetByDeploy reads every stored line and keeps
 * the ones for a single deploy, in stored order.
 */
namespace StatiGen.Core.Repositories;
using StatiGen.Core.Models.Data;
using StatiGen.Core.Services;

public interface IDeployLogRepository : IRepository<DeployLog>
{
    IEnumerable<DeployLog> GetByDeploy(int deployId);
}

public class DeployLogRepository : JsonRepository<DeployLog>, IDeployLogRepository
{
    public DeployLogRepository(ISettingsService settingsService) : base(settingsService, "deploylogs")
    {
    }

    public IEnumerable<DeployLog> GetByDeploy(int deployId) => GetAll().Where(x => x.DeployId == deployId);
}
