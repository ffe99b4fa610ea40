/*
 * Lists which of a site's built files need deploying by comparing the site's folder with its
 * group's combined folder, which DeployService fills with each file it deploys.
 */
namespace StatiGen.Core.Services;
using StatiGen.Core.Repositories;
using StatiGen.Core.Store;

public interface IPendingChangeService
{
    List<string> GetChanges(int siteId);
}

/// <summary>
/// The site's built files that its group's "combined" folder, what the group has deployed, lacks or holds with other content.
/// </summary>
public class PendingChangeService : IPendingChangeService
{
    private readonly ISiteRepository _siteRepository;
    private readonly ISiteGroupRepository _siteGroupRepository;
    private readonly IStore _store;

    public PendingChangeService(ISiteRepository siteRepository, ISiteGroupRepository siteGroupRepository, IStore store)
    {
        _siteRepository = siteRepository;
        _siteGroupRepository = siteGroupRepository;
        _store = store;
    }

    public List<string> GetChanges(int siteId)
    {
        var site = _siteRepository.GetById(siteId);
        var group = site == null ? null : _siteGroupRepository.GetById(site.SiteGroupId);
        // An unknown site or group gives an empty list, so a changes-only deploy then sends
        // nothing.
        if (site == null || group == null) return new();
        var sitePath = _store.GetSiteGroupPath(group, "sites/" + site.Id);
        var combinedPath = _store.GetSiteGroupPath(group, "combined");
        var combined = _store.FileList(combinedPath);
        // Files that exist only in combined are not returned; the group's sites share combined, so
        // a file another site deployed at the same path counts as deployed when its content is
        // equal.
        return _store.FileList(sitePath)
            .Where(x => !combined.Contains(x) || _store.ReadFile(Path.Combine(sitePath, x)) != _store.ReadFile(Path.Combine(combinedPath, x)))
            .ToList();
    }
}
