/*
 * Stores audit entries in data/auditlogs.json and offers only the generic repository operations.
 */
namespace StatiGen.Core.Repositories;
using StatiGen.Core.Models.Data;
using StatiGen.Core.Services;

public interface IAuditLogRepository : IRepository<AuditLog>
{
}

public class AuditLogRepository : JsonRepository<AuditLog>, IAuditLogRepository
{
    public AuditLogRepository(ISettingsService settingsService) : base(settingsService, "auditlogs")
    {
    }
}
