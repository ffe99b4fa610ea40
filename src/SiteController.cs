/*
 * Serves the back-office site list with recent build and deployment history, and lets callers
 * read, create, update and delete sites. Update and Remove first resolve the caller's rights for
 * that one site through PermissionsController and refuse with 403 unless the matching flag is
 * true.
 */
using System.Collections.Generic;
using System.Linq;

using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;

using Umbraco.Cms.Web.BackOffice.Controllers;
using Umbraco.Cms.Web.Common.Attributes;

using StatiGen.Core.Models;
using StatiGen.Core.Repositories;

using StatiGen.Umbraco.Models.Presentation.Site;
using StatiGen.Umbraco.Models;
using StatiGen.Core.Models.Data;
using StatiGen.Core.Utils;
using StatiGen.Umbraco.Models.Permissions;

namespace StatiGen.Umbraco.Controllers
{
    [PluginController("statigen")]
    public class SiteController : UmbracoAuthorizedApiController
    {
        private readonly ISiteRepository _siteRepository;
        private readonly IBuildRepository _buildRepository;
        private readonly IDeployRepository _deployRepository;

        public SiteController(ISiteRepository siteRepository, IBuildRepository buildRepository, IDeployRepository deployRepository)
        {
            _siteRepository = siteRepository;
            _buildRepository = buildRepository;
            _deployRepository = deployRepository;
        }

        /// <summary>
        /// Builds a PermissionsController from the request's service provider and takes this site's
        /// entry from its Sites map, keyed by the id as a string; an id with no entry yields null.
        /// </summary>
        private SitePermission? Rights(int id) => ActivatorUtilities.CreateInstance<PermissionsController>(HttpContext.RequestServices).Current().Sites.GetValueOrDefault(id.ToString());

        #region For UI
        public IActionResult GetAll()
        {
            IEnumerable<SiteDashboard> results = _siteRepository.GetAll()
                .Select(x =>
                {
                    // The dashboard starts as a copy of the properties of the site's saved form,
                    // and history is added after.
                    SiteDashboard siteDashboard = new SiteDashboard().CopyPropertiesFrom(x.ToSave());
                    // Only the 30 newest builds and, separately, the 30 newest deployments by
                    // Created are kept per site. The Select is deferred, so these queries run when
                    // the result is enumerated for the response.
                    siteDashboard.LatestBuilds = _buildRepository.GetBySite(x.Id)
                        .OrderByDescending(y => y.Created)
                        .Take(30)
                        .ToList();
                    siteDashboard.LatestDeployments = _deployRepository.GetBySite(x.Id)
                        .OrderByDescending(y => y.Created)
                        .Take(30)
                        .ToList();
                    return siteDashboard;
                });
            return Ok(results);
        }
        public IActionResult GetById(int id)
        {
            Site? item = _siteRepository.GetById(id);
            if (item == null) return NotFound();
            return Ok(item);
        }
        [HttpPost]
        public IActionResult Create([FromBody] Site data)
        {
            Site? item = _siteRepository.Insert(data);

            return Ok(item);
        }
        [HttpPut]
        public IActionResult Update(int id, [FromBody] Site data)
        {
            // A null entry and a false flag both fail the != true test, so a site with no rights
            // entry is refused with 403 rather than 404.
            if (Rights(id)?.Edit != true) return StatusCode(403);
            Site? item = _siteRepository.Update(id, data);
            return Ok(item);
        }
        [HttpDelete]
        public IActionResult Remove(int id)
        {
            // Same rule as Update, checked against the Remove flag.
            if (Rights(id)?.Remove != true) return StatusCode(403);
            _siteRepository.Delete(id);
            return Ok();
        }
        #endregion
    }
}
