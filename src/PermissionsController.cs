/*
 * Works out what the signed-in back-office user may do across site groups and sites, and lets
 * holders of the manage-permissions right edit the stored permission records. GetCurrentUser
 * builds one Permissions object whose group and site entries are keyed by stringified ids. Admins
 * get every flag set. Everyone else starts with all flags false for every group and site in the
 * database, then gains each flag that any of their user groups' stored records grants. Current
 * hands that result to other controllers, and the write actions here gate on its ManagePermissions
 * flag.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;

using Microsoft.AspNetCore.Mvc;

using Umbraco.Cms.Core.Services;
using Umbraco.Cms.Web.BackOffice.Controllers;
using Umbraco.Cms.Web.Common.Attributes;
using Umbraco.Cms.Core.Security;

using StatiGen.Core.Models.Data;
using StatiGen.Core.Repositories;
using StatiGen.Core.Services;
using StatiGen.Core.Store;

using StatiGen.Umbraco.Models;
using StatiGen.Umbraco.Models.Presentation;
using StatiGen.Core.Utils;
using StatiGen.Umbraco.Models.Presentation.Site;
using StatiGen.Umbraco.Models.MachineModels.Settings;
using StatiGen.Umbraco.Models.Permissions;
using StatiGen.Umbraco.Services.Permissions;

namespace StatiGen.Umbraco.Controllers
{
    [PluginController("statigen")]
    public class PermissionsController : UmbracoAuthorizedApiController
    {
        
        private readonly IUserService _userService;
        private readonly IPermissionRepository _permissionRepository;
        private readonly IBackOfficeSecurityAccessor _backOfficeSecurityAccessor;
        private readonly ISiteGroupRepository _siteGroupRepository;
        private readonly ISiteRepository _siteRepository;
        private readonly ISettingsService _settingsService;

        public PermissionsController(IUserService userService, IPermissionRepository permissionRepository, IBackOfficeSecurityAccessor backOfficeSecurityAccessor, ISiteGroupRepository siteGroupRepository, ISiteRepository siteRepository, ISettingsService settingsService)
        {
            _userService = userService;
            _permissionRepository = permissionRepository;
            _backOfficeSecurityAccessor = backOfficeSecurityAccessor;
            _siteGroupRepository = siteGroupRepository;
            _siteRepository = siteRepository;
            _settingsService = settingsService;
        }

        public IActionResult GetCurrentUser()
        {
            Permissions permissions = new Permissions();
            // The UI on/off switch comes from app settings and is set before the user check, so
            // even the response for a missing user carries it.
            permissions.Active = _settingsService.GetAppSettings().UiActive;

            var CurrentUser = _backOfficeSecurityAccessor.BackOfficeSecurity?.CurrentUser;
            // With no back-office user, the response has Active set and no group or site entries
            // added by this method.
            if (CurrentUser == null) return Ok(permissions);

            // Admin status is decided only by membership of a user group whose alias is exactly
            // "admin".
            bool isAdmin = CurrentUser.Groups.Any(x => x.Alias == "admin");
            
            // get ALL groups and sites from database
            List<SiteGroup> groups = _siteGroupRepository.GetAll().ToList();
            List<Site> allSites = _siteRepository.GetAll().ToList();

            // give admin ALL! People shouldn't manage themselves out of a job
            if (isAdmin)
            {
                permissions.ManagePermissions = true;
                permissions.CreateSiteGroup = true;
                foreach (SiteGroup group in groups)
                {
                    // Keys are ids as strings, the same form stored permission records use and
                    // SiteController looks up.
                    permissions.Groups.Add(group.Id.ToString(), new SiteGroupPermission()
                    {
                        Display = true,
                        Remove = true,
                        Edit = true,
                        CreateSite = true
                    });
                }

                foreach (Site site in allSites)
                {
                    permissions.Sites.Add(site.Id.ToString(), new SitePermission()
                    {
                        
                        Display = true,
                        Remove = true,
                        Edit = true,
                        Build = true,
                        Deploy = true
                    });
                }

                // Admins return here, so the stored per-group records below are never read for
                // them.
                return Ok(permissions);
            }
            else
            {
                // Seeding every current group and site with false gives the UI an entry for each
                // and fixes the set of keys the merge below may touch.
                foreach (SiteGroup group in groups)
                {
                    permissions.Groups.Add(group.Id.ToString(), new SiteGroupPermission()
                    {
                        Display = false,
                        Remove = false,
                        Edit = false,
                        CreateSite = false
                    });
                }

                foreach (Site site in allSites)
                {
                    permissions.Sites.Add(site.Id.ToString(), new SitePermission()
                    {
                        Display = false,
                        Remove = false,
                        Edit = false,
                        Build = false,
                        Deploy = false
                    });
                }
            }

            // Grants from the user's groups are OR-ed together: a flag is only copied when it is
            // true, so no group can take away what another granted. For example, if one group's
            // record grants Edit on site "5" and another grants Build on it, the user ends with
            // Edit and Build true on site 5 and the other flags false.
            foreach (var group in CurrentUser.Groups)
            {
                Permissions groupPermissions = _permissionRepository.GetByUserGroupId(group.Id);
                if (groupPermissions != null)
                {
                    if (groupPermissions.ManagePermissions) permissions.ManagePermissions = groupPermissions.ManagePermissions;
                    if (groupPermissions.CreateSiteGroup) permissions.CreateSiteGroup = groupPermissions.CreateSiteGroup;

                    foreach (KeyValuePair<string, SiteGroupPermission> kvp in groupPermissions.Groups)
                    {
                        // Entries for group ids that are not in the database are ignored, so
                        // stored records cannot add keys.
                        if (permissions.Groups.ContainsKey(kvp.Key))
                        {
                            if (kvp.Value.Display) permissions.Groups[kvp.Key].Display = kvp.Value.Display;
                            if (kvp.Value.Remove) permissions.Groups[kvp.Key].Remove = kvp.Value.Remove;
                            if (kvp.Value.Edit) permissions.Groups[kvp.Key].Edit = kvp.Value.Edit;
                            if (kvp.Value.CreateSite) permissions.Groups[kvp.Key].CreateSite = kvp.Value.CreateSite;
                        }
                    }
                    foreach (KeyValuePair<string, SitePermission> kvp in groupPermissions.Sites)
                    {
                        if (permissions.Sites.ContainsKey(kvp.Key))
                        {
                            if (kvp.Value.Display) permissions.Sites[kvp.Key].Display = kvp.Value.Display;
                            if (kvp.Value.Remove) permissions.Sites[kvp.Key].Remove = kvp.Value.Remove;
                            if (kvp.Value.Edit) permissions.Sites[kvp.Key].Edit = kvp.Value.Edit;
                            if (kvp.Value.Build) permissions.Sites[kvp.Key].Build = kvp.Value.Build;
                            if (kvp.Value.Deploy) permissions.Sites[kvp.Key].Deploy = kvp.Value.Deploy;
                        }
                    }
                }
            }



            return Ok(permissions);
        }

        /// <summary>
        /// Lists every back-office user group for the permissions editor, falling back to the alias
        /// when a group has no name.
        /// </summary>
        public IActionResult GetUserGroups()
        {
            List<Group> groups = _userService.GetAllUserGroups()
                .Select(x => new Group()
                {
                    Id = x.Id,
                    Alias = x.Alias,
                    Name = x.Name ?? x.Alias,
                }).ToList();
            return Ok(groups);
        }

        /// <summary>
        /// The casts hold because every return path of GetCurrentUser is Ok(permissions);
        /// SiteController calls this on an instance it builds per request.
        /// </summary>
        internal Permissions Current() => (Permissions)((OkObjectResult)GetCurrentUser()).Value!;

        #region For UI
        /// <summary>
        /// Reads of permission records are not gated; only Create, Update and Remove check
        /// ManagePermissions.
        /// </summary>
        public IActionResult GetAll()
        {
            IEnumerable<Permissions> result = _permissionRepository.GetAll();
            return Ok(result);
        }
        public IActionResult GetById(int id)
        {
            var result = _permissionRepository.GetById(id);
            if (result == null) return NotFound();
            return Ok(result);
        }
        [HttpPost]
        public IActionResult Create([FromBody] Permissions data)
        {
            // Rights are recomputed from the caller's groups on each call; without
            // ManagePermissions the request ends with 403 before anything is written.
            if (!Current().ManagePermissions) return StatusCode(403);
            var result = _permissionRepository.Insert(data);
            return Ok(result);
        }
        [HttpPut]
        public IActionResult Update(int id, [FromBody] Permissions data)
        {
            if (!Current().ManagePermissions) return StatusCode(403);
            var result = _permissionRepository.Update(id, data);
            return Ok(result);
        }
        [HttpDelete]
        public IActionResult Remove(int id)
        {
            if (!Current().ManagePermissions) return StatusCode(403);
            _permissionRepository.Delete(id);
            return Ok();
        }
        #endregion
    }
}
