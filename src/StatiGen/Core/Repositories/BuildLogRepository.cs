/*
 * Stores build log lines in data/buildlogs.json; GetByBuild reads every stored line and keeps the
 * ones for a single build, in stored order.
 */
namespace StatiGen.Core.Repositories;
using StatiGen.Core.Models.Data;
using StatiGen.Core.Services;

public interface IBuildLogRepository : IRepository<BuildLog>
{
    IEnumerable<BuildLog> GetByBuild(int buildId);
}

public class BuildLogRepository : JsonRepository<BuildLog>, IBuildLogRepository
{
    public BuildLogRepository(ISettingsService settingsService) : base(settingsService, "buildlogs")
    {
    }

    public IEnumerable<BuildLog> GetByBuild(int buildId) => GetAll().Where(x => x.BuildId == buildId);
}
