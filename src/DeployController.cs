/*
 * Back-office endpoints that start a deployment of a site and then report on it. DeployChanges and
 * DeployAll both call the deploy service and differ only in the flag they pass; each returns the
 * new deployment id, which is what the status and log endpoints take. A returned id of 0 is
 * treated as failure.
 */
using Microsoft.AspNetCore.Mvc;
using StatiGen.Core.Repositories;
using StatiGen.Core.Services;
using Umbraco.Cms.Web.Common.Attributes;
using Umbraco.Cms.Web.BackOffice.Controllers;

namespace StatiGen.Umbraco.Controllers;

[PluginController("statigen")]
public class DeployController : UmbracoAuthorizedApiController
{
    private readonly IDeployService _deployService;
    private readonly IDeployRepository _deployRepository;
    private readonly IDeployLogRepository _deployLogRepository;
    private readonly IPendingChangeService _pendingChangeService;
    private readonly ISiteRepository _siteRepository;

    public DeployController(
        IDeployService deployService, IDeployRepository deployRepository, IDeployLogRepository deployLogRepository,
        ISiteRepository siteRepository,
        IPendingChangeService pendingChangeService)
    {
        _deployService = deployService;
        _deployLogRepository = deployLogRepository;
        _siteRepository = siteRepository;
        _pendingChangeService = pendingChangeService;
        _deployRepository = deployRepository;
    }

    [HttpPost]
    public IActionResult DeployChanges(int siteId)
    {
        // The flag is true here and false in DeployAll; any non-zero id is sent back as a string
        // under deployId.
        var deploymentId = _deployService.Deploy(siteId, true);
        if (deploymentId == 0)
        {
            return Problem("Deploy Failed");
        }
        var message = new Dictionary<string, string>()
        {
            { "status", "started" },
            { "deployId", deploymentId.ToString() }
        };
        return Ok(message);
    }

    [HttpPost]
    public IActionResult DeployAll(int siteId)
    {
        var deploymentId = _deployService.Deploy(siteId, false);
        if (deploymentId == 0)
        {
            return Problem("Deploy Failed");
        }
        var message = new Dictionary<string, string>()
        {
            { "status", "started" },
            { "deployId", deploymentId.ToString() }
        };
        return Ok(message);
    }

    /// <summary>
    /// Returns the log entries of the deployment given by deployId; siteId is not used, and an
    /// unknown id does not produce a 404 here.
    /// </summary>
    public IActionResult GetLatestDeploymentLogs(int siteId, int deployId)
    {
        var logs = _deployLogRepository.GetByDeploy(deployId);
        return Ok(logs);
    }
    /// <summary>
    /// Unlike GetLatestDeploymentLogs, this checks that the deployment exists and returns 404 if it
    /// does not, then sends the deploy record with its logs.
    /// </summary>
    public IActionResult GetDeploymentStatus(int siteId, int deployId)
    {
        var deploy = _deployRepository.GetById(deployId);
        if (deploy == null)
        {
            return NotFound();
        }
        var logs = _deployLogRepository.GetByDeploy(deployId);
        var message = new Dictionary<string, object>()
        {
            { "deploy", deploy },
            { "logs", logs }
        };
        return Ok(message);
    }

    /// <summary>
    /// Returns the site record with the pending changes the service reports for it; an unknown
    /// siteId gives 404 before the service is called.
    /// </summary>
    public IActionResult GetDeploymentConfirmInfo(int siteId)
    {
        var data = new Dictionary<string, object>();
        var site = _siteRepository.GetById(siteId);
        if (site == null)
        {
            return NotFound();
        }
        data.Add("site", site);
        data.Add("changes", _pendingChangeService.GetChanges(site.Id));
        return Ok(data);
    }
}
