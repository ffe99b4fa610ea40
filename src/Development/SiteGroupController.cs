/*
 * Exposes site-group create, read, update and delete to the back office under the "statigendev"
 * plugin area. Each action passes straight through to the injected site-group repository and wraps
 * the outcome in an HTTP result, keeping no state of its own beyond that repository.
 */
using System.Collections.Generic;

using Microsoft.AspNetCore.Mvc;

using Umbraco.Cms.Web.BackOffice.Controllers;
using Umbraco.Cms.Web.Common.Attributes;

using StatiGen.Core.Models;
using StatiGen.Core.Repositories;

using StatiGen.Umbraco.Models.Presentation;
using StatiGen.Umbraco.Models.MachineModels.Settings;
using StatiGen.Core.Models.Data;

namespace StatiGen.Umbraco.Controllers.Development
{
    [PluginController("statigendev")]
    public class SiteGroupController : UmbracoAuthorizedApiController
    {
        private readonly ISiteGroupRepository _siteGroupRepository;
        public SiteGroupController(ISiteGroupRepository siteGroupRepository)
        {
            _siteGroupRepository = siteGroupRepository;
        }

        #region For UI
        public IActionResult GetAll()
        {
            IEnumerable<SiteGroup> result = _siteGroupRepository.GetAll();
            return Ok(result);
        }
        public IActionResult GetById(int id)
        {
            SiteGroup result = _siteGroupRepository.GetById(id);
            // A group the repository cannot find comes back as null, which maps to 404 here; every
            // other path answers 200.
            if (result == null) return NotFound();
            return Ok(result);
        }
        [HttpPost]
        public IActionResult Create([FromBody] SiteGroup data)
        {
            SiteGroup result = _siteGroupRepository.Insert(data);
            return Ok(result);
        }
        [HttpPut]
        public IActionResult Update(int id, [FromBody] SiteGroup data)
        {
            // The route id picks the row and the body carries the new values; whatever the
            // repository returns is echoed back.
            SiteGroup result = _siteGroupRepository.Update(id, data);
            return Ok(result);
        }
        [HttpDelete]
        public IActionResult Remove(int id)
        {
            _siteGroupRepository.Delete(id);
            // Delete returns nothing, so success is reported as an empty 200.
            return Ok();
        }
        #endregion
    }
}
