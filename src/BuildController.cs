/*
 * Back-office endpoints that start a site build and read the logs of builds. BuildSite hands the
 * site id to the build service, while the log endpoints first look up a build record, answer 404
 * when it is missing, and otherwise return the record together with its log entries.
 */
using Microsoft.AspNetCore.Mvc;
using StatiGen.Core.Repositories;
using StatiGen.Core.Services;
using Umbraco.Cms.Web.Common.Attributes;
using Umbraco.Cms.Web.BackOffice.Controllers;

namespace StatiGen.Umbraco.Controllers;

[PluginController("statigen")]
public class BuildController : UmbracoAuthorizedApiController
{
    private readonly IBuildService _buildService;
    private readonly IBuildRepository _buildRepository;
    private readonly IBuildLogRepository _buildLogRepository;

    public BuildController(IBuildService buildService, IBuildRepository buildRepository, IBuildLogRepository buildLogRepository)
    {
        _buildService = buildService;
        _buildRepository = buildRepository;
        _buildLogRepository = buildLogRepository;
    }

    [HttpPost]
    public IActionResult BuildSite(int siteId)
    {
        // The reply is the same fixed string whatever the build service does, unless the call
        // throws; nothing returned by the service is checked here.
        _buildService.BuildSite(siteId);
        return Ok("Publish Site");
    }
    public IActionResult GetLatestBuildLogs(int siteId)
    {
        var build = _buildRepository.GetLatestBySite(siteId);
        if (build == null)
        {
            return NotFound();
        }
        // Only the 20 most recent entries of the site's latest build are returned, newest first.
        var logs = _buildLogRepository.GetByBuild(build.Id).OrderByDescending(x => x.Created).Take(20);
        var coll = new Dictionary<string, object>()
        {
            { "build", build },
            { "logs", logs },
        };
        return Ok(coll);
    }
    public IActionResult GetBuildLogs(int siteId, int buildId, int page = 1, int pageSize = 0)
    {
        if (page < 1) page = 1;
        if (pageSize < 0) pageSize = 0;
        // The build is found by buildId alone; siteId is not used in this method.
        var build = _buildRepository.GetById(buildId);
        if (build == null)
        {
            return NotFound();
        }
        // These entries keep the repository's order, unlike GetLatestBuildLogs, which sorts newest
        // first; the count covers every entry of the build.
        var all = _buildLogRepository.GetByBuild(build.Id);
        var logs = all;
        // As with the audit log, pageSize 0 returns every entry, and page 0 is read as page 1.
        if (pageSize > 0) logs = logs.Skip((page - 1) * pageSize).Take(pageSize);

        var pagination = new Dictionary<string, object>()
        {
            { "page", page },
            { "pageSize", pageSize },
            { "count", all.Count() },
        };
        var results = new Dictionary<string, object>()
        {
            { "pagination", pagination },
            { "build", build },
            { "logs", logs },
        };

        return Ok(results);
    }
}
