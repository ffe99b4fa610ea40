/*
 * Serves the back-office audit log as a JSON page of entries, newest first, each joined by id to
 * the user and the site it concerns. Users, sites and log entries are each loaded in full before
 * paging, so the returned count is the total number of entries, not the length of the page.
 */
using Microsoft.AspNetCore.Mvc;
using StatiGen.Core.Repositories;
using StatiGen.Core.Services;
using Umbraco.Cms.Web.Common.Attributes;
using Umbraco.Cms.Web.BackOffice.Controllers;
using Umbraco.Cms.Core.Web;
using Umbraco.Cms.Core.Services;

namespace StatiGen.Umbraco.Controllers;


[PluginController("statigen")]
public class AuditLogController : UmbracoAuthorizedApiController
{
    private readonly IAuditLogRepository _auditLogRepository;

    private readonly IUserService _userService;

    private readonly ISiteRepository _siteRepository;

    public AuditLogController(IAuditLogRepository auditLogRepository, IUserService userService, ISiteRepository siteRepository)
    {
        _auditLogRepository = auditLogRepository;
        _userService = userService;
        _siteRepository = siteRepository;
    }

    /// <summary>
    /// A pageSize of 0 turns paging off and returns every entry; a negative size is clamped to 0
    /// and so does the same.
    /// </summary>
    public IActionResult GetLogs(int page = 1, int pageSize = 0)
    {
        // Pages are 1-based, so page 0 or below is read as page 1.
        if (page < 1) page = 1;
        if (pageSize < 0) pageSize = 0;

        var users = _userService.GetAll(0, Int32.MaxValue, out long _);
        var sites = _siteRepository.GetAll().ToList();

        var all = _auditLogRepository.GetAll().OrderByDescending(x => x.Created).ToList();
        var logItems = all;
        // With page 3 and pageSize 10, Skip(20).Take(10) yields the 21st to 30th newest entries; a
        // page past the end gives an empty list.
        if (pageSize > 0) logItems = logItems.Skip((page - 1) * pageSize).Take(pageSize).ToList();

        // An id with no matching user or site comes out as "Unknown" rather than failing; the
        // Select is deferred, so these lookups run when the result is serialized.
        var logRecords = logItems.Select(log => new Dictionary<string, object>()
        {
            { "id", log.Id },
            { "created", log.Created },
            { "userId", log.UserId },
            { "userName", users.FirstOrDefault(x => x.Id == log.UserId)?.Name ?? "Unknown" },
            { "userEmail", users.FirstOrDefault(x => x.Id == log.UserId)?.Email ?? "Unknown" },
            { "siteId", log.SiteId },
            { "siteName", sites.FirstOrDefault(x => x.Id == log.SiteId)?.Name ?? "Unknown" },
            { "action", log.Action },
            { "actionId", log.ActionId },
            { "message", log.Message },
        });

        // The count comes from the unpaged list, so the client can work out how many pages there
        // are.
        var pagination = new Dictionary<string, object>()
        {
            { "page", page },
            { "pageSize", pageSize },
            { "count", all.Count() },
        };
        var results = new Dictionary<string, object>()
        {
            { "pagination", pagination },
            { "data", logRecords },
        };

        return Ok(results);
    }
}
