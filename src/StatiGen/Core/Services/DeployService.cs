/*
 * Deploys a site's built files. Deploy checks the site, its deployer and the deployer's mandatory
 * options, records a Running deploy and an audit entry, then starts Run in the background and
 * returns the deploy id. Run sends either the pending changes or every built file through the
 * deployer and copies each sent file into the group's combined folder. It logs each step, then
 * stores Completed or Failed.
 */
using StatiGen.Core.Builders;
using StatiGen.Core.Interfaces;
using StatiGen.Core.Models.Data;
using StatiGen.Core.Repositories;
using StatiGen.Core.Store;
using Umbraco.Cms.Core.Security;

namespace StatiGen.Core.Services;

public interface IDeployService
{
    /// <summary>
    /// Starts a deploy of the site's pending changes, or of all its built files, and returns its id; 0 when it could not start.
    /// </summary>
    int Deploy(int siteId, bool changesOnly);
}

public class DeployService : IDeployService
{
    private readonly ISiteRepository _siteRepository;
    private readonly ISiteGroupRepository _siteGroupRepository;
    private readonly IDeployRepository _deployRepository;
    private readonly IDeployLogRepository _deployLogRepository;
    private readonly IAuditLogRepository _auditLogRepository;
    private readonly IBackOfficeSecurityAccessor _backOfficeSecurityAccessor;
    private readonly IPendingChangeService _pendingChangeService;
    private readonly IStore _store;
    private readonly DeployerCollection _deployerCollection;

    public DeployService(
        ISiteRepository siteRepository, ISiteGroupRepository siteGroupRepository, IDeployRepository deployRepository,
        IDeployLogRepository deployLogRepository, IAuditLogRepository auditLogRepository,
        IBackOfficeSecurityAccessor backOfficeSecurityAccessor, IPendingChangeService pendingChangeService, IStore store,
        DeployerCollection deployerCollection)
    {
        _siteRepository = siteRepository;
        _siteGroupRepository = siteGroupRepository;
        _deployRepository = deployRepository;
        _deployLogRepository = deployLogRepository;
        _auditLogRepository = auditLogRepository;
        _backOfficeSecurityAccessor = backOfficeSecurityAccessor;
        _pendingChangeService = pendingChangeService;
        _store = store;
        _deployerCollection = deployerCollection;
    }

    public int Deploy(int siteId, bool changesOnly)
    {
        var site = _siteRepository.GetById(siteId);
        // With no site, site?.Deployer is null and matches no Identifier, so deployer is null as
        // well.
        var deployer = _deployerCollection.FirstOrDefault(x => x.Identifier == site?.Deployer);
        // A mandatory option that is absent or empty blocks the deploy; GetValueOrDefault yields
        // null for a missing key.
        if (site == null || deployer == null
            || deployer.OptionListMandatory.Any(x => string.IsNullOrEmpty(site.DeployerOptions.GetValueOrDefault(x))))
        {
            // Insert numbers the first row 1, so 0 signals that no deploy was started.
            return 0;
        }
        var deploy = _deployRepository.Insert(new Deploy() { SiteId = site.Id, Created = DateTime.Now, Status = "Running" });
        _auditLogRepository.Insert(new AuditLog()
        {
            Created = DateTime.Now,
            UserId = _backOfficeSecurityAccessor.BackOfficeSecurity?.CurrentUser?.Id ?? 0,
            SiteId = site.Id,
            Action = "Deploy",
            ActionId = deploy.Id,
        });
        // Not awaited; the returned id lets the caller follow the deploy's log and status.
        Task.Run(() => Run(site, deployer, deploy, changesOnly));
        return deploy.Id;
    }

    private void Run(Site site, IDeployer deployer, Deploy deploy, bool changesOnly)
    {
        try
        {
            var group = _siteGroupRepository.GetById(site.SiteGroupId)
                ?? throw new Exception($"Site group {site.SiteGroupId} does not exist");
            var sitePath = _store.GetSiteGroupPath(group, "sites/" + site.Id);
            // changesOnly uses PendingChangeService, which compares the site folder with the
            // group's combined folder.
            var files = changesOnly ? _pendingChangeService.GetChanges(site.Id) : _store.FileList(sitePath);
            foreach (var file in files)
            {
                var content = _store.ReadFile(Path.Combine(sitePath, file));
                deployer.Deploy(file, content, site.DeployerOptions);
                // The file is saved to combined only after Deploy returns, so a file whose deploy
                // throws stays pending; the loop stops at that file, and the files before it stay
                // deployed and recorded.
                _store.SaveFile(_store.GetSiteGroupPath(group, "combined/" + file), content);
                Log(deploy, $"Deployed {file}");
            }
            deploy.Status = "Completed";
        }
        catch (Exception e)
        {
            Log(deploy, e.Message);
            deploy.Status = "Failed";
        }
        // Runs after success or failure to store the final status.
        _deployRepository.Update(deploy.Id, deploy);
    }

    private void Log(Deploy deploy, string message) =>
        _deployLogRepository.Insert(new DeployLog() { DeployId = deploy.Id, Created = DateTime.Now, Message = message });
}
