/*
 * Gives back-office maintenance views of each site group's storage. ListFiles reports the size of
 * the sites and combined folders and, on request, the full file list, while DeleteCombinedFiles
 * clears the combined folder. Both walk every site group from the repository and reach the store
 * only through paths built from the group. Exceptions are caught per step, so a broken group or
 * folder drops its entries from the output instead of failing the request.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.AspNetCore.Mvc;

using Umbraco.Cms.Web.BackOffice.Controllers;
using Umbraco.Cms.Web.Common.Attributes;

using StatiGen.Core.Repositories;

using StatiGen.Umbraco.Models.Presentation;
using StatiGen.Core.Store;

namespace StatiGen.Umbraco.Controllers
{
    [PluginController("statigen")]
    public class ToolsController : UmbracoAuthorizedApiController
    {
        private readonly IStore _store;
        private readonly ISiteGroupRepository _siteGroupRepository;
        public ToolsController(ISiteGroupRepository siteGroupRepository, IStore store)
        {
            _store = store;
            _siteGroupRepository = siteGroupRepository;
        }

        #region For UI
        public IActionResult ListFiles([FromQuery] bool showFiles = false)
        {
            Dictionary<string, object> output = new();
            
            foreach (var siteGroup in _siteGroupRepository.GetAll())
            {
                try
                {
                    string sitesPath = _store.GetSiteGroupPath(siteGroup, "sites");
                    // Integer division truncates: 5,000,000 bytes gives 4882 KB and then 4 MB, and
                    // anything under 1 MB shows as 0MB.
                    long totalMegabytes = _store.GetDirectorySize(sitesPath) / 1024 / 1024;
                    // Keys use the group name, so if two groups share a name the second Add throws
                    // and that entry is dropped by the catch.
                    output.Add($"{siteGroup.Name} Sites Size: ", $"{totalMegabytes}MB");
                }
                catch (Exception) { /* skip */ }
                try
                {
                    string combinedPath = _store.GetSiteGroupPath(siteGroup, "combined");
                    long totalMegabytes = _store.GetDirectorySize(combinedPath) / 1024 / 1024;
                    output.Add($"{siteGroup.Name} Combined Size: ", $"{totalMegabytes}MB");
                }
                catch (Exception) { /* skip */ }

                // The file list is opt-in from the query string and covers the group's whole root,
                // passed as an empty subpath.
                if (showFiles)
                {
                    try
                    {
                        string path = _store.GetSiteGroupPath(siteGroup, "");
                        List<string> filesList = _store.FileList(path);
                        output.Add($"{siteGroup.Name} FileList: ", filesList);
                    }
                    catch (Exception) { /* skip */ }
                }
            }

            return Ok(output);
        }
        /// <summary>
        /// Defaults to a dry run: without commit=true it only reports which files would be deleted.
        /// </summary>
        public IActionResult DeleteCombinedFiles([FromQuery] bool commit = false)
        {
            Dictionary<string, string> output = new();
            foreach (var siteGroup in _siteGroupRepository.GetAll())
            {
                try
                {
                    string combinedPath = _store.GetSiteGroupPath(siteGroup, "combined");
                    // Listed names are treated as relative to the combined folder and sorted so
                    // the report reads in order.
                    List<string> files = _store.FileList(combinedPath).OrderBy(x => x).ToList();
                    foreach (string file in files)
                    {
                        string path = _store.GetSiteGroupPath(siteGroup, "combined/" + file);
                        if (commit)
                        {
                            try
                            {
                                // A failed removal is recorded as "Not Deleted" and the loop moves
                                // on to the next file.
                                _store.RemoveFile(path);
                                output.Add(path, "Deleted");
                            }
                            catch (Exception) { output.Add(path, "Not Deleted"); }
                        }
                        else
                        {
                            output.Add(path, "(Dry Run) Deleted");
                        }
                    }
                    // The folder is cleaned only in commit mode and only after every file has been
                    // tried; an exception here or while listing skips the rest of that group.
                    if (commit) _store.CleanPath(combinedPath);
                }
                catch (Exception) { /* skip */ }
            }
            return Ok(output);
        }
        #endregion
    }
}
