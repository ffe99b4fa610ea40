/*
 * Supplies the back office with option lists: the registered builders, post-build actions,
 * transformers and deployers, and the content nodes that can serve as site roots or content roots.
 * Each list is a sequence of dictionaries holding a display name and a value, which is the
 * identifier as a string for plugin types and the node id for content. The two root lists read the
 * published content cache through the current Umbraco context and answer with a problem response
 * when there is no context or no cache.
 */
using Microsoft.AspNetCore.Mvc;
using StatiGen.Core.Builders;
using StatiGen.Core.Interfaces;
using StatiGen.Core.Services;
using Umbraco.Cms.Core.Models.PublishedContent;
using Umbraco.Cms.Core.Models;
using Umbraco.Cms.Core.Services;
using Umbraco.Cms.Core.Web;
using Umbraco.Cms.Core.PublishedCache;
using Umbraco.Extensions;
using Umbraco.Cms.Web.Common.Attributes;
using Umbraco.Cms.Web.BackOffice.Controllers;

namespace StatiGen.Umbraco.Controllers;

[PluginController("statigen")]
public class DataController : UmbracoAuthorizedApiController
{
    /// <summary>
    /// Collections of pluggable types listed by the Get methods below; each item exposes at least a
    /// Name and an Identifier.
    /// </summary>
    private readonly BuilderCollection _builderCollection;
    private readonly PostBuildActionCollection _postBuildActionCollection;
    private readonly DeployerCollection _deployerCollection;
    private readonly TransformerCollection _transformerCollection;
    private readonly IDomainService _domainsService;
    private readonly IUmbracoContextAccessor _umbracoContextAccessor;
    private readonly ISettingsService _settingsService;

    public DataController(
        BuilderCollection builderCollection, PostBuildActionCollection postBuildActionCollection, DeployerCollection deployerCollection, TransformerCollection transformerCollection,
        IDomainService domainsService, IUmbracoContextAccessor umbracoContextAccessor,
        ISettingsService settingsService)
    {
        _builderCollection = builderCollection;
        _postBuildActionCollection = postBuildActionCollection;
        _deployerCollection = deployerCollection;
        _transformerCollection = transformerCollection;
        _domainsService = domainsService;
        _umbracoContextAccessor = umbracoContextAccessor;
        _settingsService = settingsService;
    }

    /// <summary>
    /// An empty collection gives an empty JSON array; the Any check only skips the loop.
    /// </summary>
    public IActionResult GetBuilders()
    {
        var list = new List<Dictionary<string, string>>();
        if (_builderCollection.Any())
        {
            foreach (var col in _builderCollection)
            {
                var item = new Dictionary<string, string>()
                {
                    { "name", col.Name },
                    { "value", col.Identifier.ToString() },
                };
                list.Add(item);
            }
        }
        return Ok(list);
    }

    public IActionResult GetPostBuildActions()
    {
        var list = new List<Dictionary<string, string>>();
        if (_postBuildActionCollection.Any())
        {
            foreach (var col in _postBuildActionCollection)
            {
                var item = new Dictionary<string, string>()
                {
                    { "name", col.Name },
                    { "value", col.Identifier.ToString() },
                };
                list.Add(item);
            }
        }
        return Ok(list);
    }

    /// <summary>
    /// Transformers are listed in ascending Weight, so the client receives them in that order, and
    /// forBuilders is passed through unchanged.
    /// </summary>
    public IActionResult GetTransformers()
    {
        var list = new List<Dictionary<string, object>>();
        if (_transformerCollection.Any())
        {
            foreach (var col in _transformerCollection.OrderBy(x => x.Weight))
            {
                var item = new Dictionary<string, object>()
                {
                    { "name", col.Name },
                    { "forBuilders", col.ForBuilders },
                    { "value", col.Identifier.ToString() },
                };
                list.Add(item);
            }
        }
        return Ok(list);
    }

    /// <summary>
    /// Deployers also carry their mandatory and optional option lists, passed through unchanged.
    /// </summary>
    public IActionResult GetDeployers()
    {
        var list = new List<Dictionary<string, object>>();
        if (_deployerCollection.Any())
        {
            foreach (var col in _deployerCollection)
            {
                var item = new Dictionary<string, object>()
                {
                    { "name", col.Name },
                    { "value", col.Identifier.ToString() },
                    { "optionListMandatory", col.OptionListMandatory },
                    { "optionListOptional", col.OptionListOptional },
                };
                list.Add(item);
            }
        }
        return Ok(list);
    }

    /// <summary>
    /// Lists every published node of each content type alias named in the app settings'
    /// SiteContentTypes; an alias not found in the content cache is skipped.
    /// </summary>
    public IActionResult GetSiteRoots()
    {
        if (!_umbracoContextAccessor.TryGetUmbracoContext(out IUmbracoContext umbracoContext))
        {
            return Problem("unable to get content");
        }
        if (umbracoContext.Content == null)
        {
            return Problem("Content Cache is null");
        }

        var list = new List<Dictionary<string, object>>();

        // Get roots nodes by Content Types
        var contentTypesAliases = _settingsService.GetAppSettings().SiteContentTypes;
        if (contentTypesAliases.Any())
        {
            foreach (var alias in contentTypesAliases)
            {
                var typeObj = umbracoContext.Content.GetContentType(alias);
                if (typeObj != null)
                {
                    var roots = umbracoContext.Content.GetByContentType(typeObj);
                    foreach (var root in roots)
                    {
                        var item = new Dictionary<string, object>();
                        // The type alias is appended to the name, so a node named Home of type
                        // home shows as "Home (home)".
                        item.Add("name", $"{root.Name} ({root.ContentType.Alias})");
                        item.Add("value", root.Id);

                        list.Add(item);
                    }
                }
            }
        }

        return Ok(list);
    }

    /// <summary>
    /// Builds one entry for each distinct root node that has a domain assigned, with a name that
    /// shows its path from the top of the content tree; GetAll(true) includes wildcard domains.
    /// </summary>
    public IActionResult GetContentRoots()
    {
        if (!_umbracoContextAccessor.TryGetUmbracoContext(out IUmbracoContext umbracoContext))
        {
            return Problem("unable to get content");
        }
        if (umbracoContext.Content == null)
        {
            return Problem("Content Cache is null");
        }

        var list = new List<Dictionary<string, object>>();

        var domains = _domainsService.GetAll(true).ToList();
        foreach (var domain in domains)
        {
            // Several domains can point at the same root, so a root already in the list is
            // skipped; the dynamic cast makes the boxed id compare by value rather than by
            // reference.
            var exists = list.Any(x => (dynamic)x["value"] == domain.RootContentId);
            if (!exists && domain.RootContentId.HasValue)
            {
                // A domain whose root node is not in the published cache is left out.
                var root = umbracoContext.Content.GetById(domain.RootContentId.Value);
                if (root != null)
                {
                    var name = root.Name;
                    // Ancestors are sorted by Level so the path runs from the top down; a root
                    // under A, which sits under nothing, and B gives "A / B / Root".
                    var ancestors = root.Ancestors().OrderBy(x => x.Level).Select(x => x.Name).ToList();
                    if (ancestors.Any())
                    {
                        name = string.Join(" / ", ancestors) + " / " + root.Name;
                    }

                    var item = new Dictionary<string, object>();
                    item.Add("name", name);
                    item.Add("value", domain.RootContentId);
                    // These are the ids of the nodes above the root, in the order Ancestors
                    // returns them, not sorted by level as the name is.
                    item.Add("ancestors", root.Ancestors().Select(x => x.Id));

                    list.Add(item);
                }
            }
        }

        return Ok(list);
    }
}
