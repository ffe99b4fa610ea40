/*
 * Builds a site's static files. BuildSite records a Running build and an audit entry, then starts
 * Run in the background and returns at once. Run resolves the prerequisites, empties the site's
 * folder and builds every page of the root's subtree, passing each through the transformers before
 * saving it. It then runs the selected post-build actions, logs each step, and stores Completed or
 * Failed.
 */
using StatiGen.Core.Builders;
using StatiGen.Core.Models.Data;
using StatiGen.Core.Repositories;
using StatiGen.Core.Store;
using Umbraco.Cms.Core.Models.PublishedContent;
using Umbraco.Cms.Core.Security;
using Umbraco.Cms.Core.Web;

namespace StatiGen.Core.Services;

public interface IBuildService
{
    void BuildSite(int siteId);
}

public class BuildService : IBuildService
{
    private readonly ISiteRepository _siteRepository;
    private readonly ISiteGroupRepository _siteGroupRepository;
    private readonly IBuildRepository _buildRepository;
    private readonly IBuildLogRepository _buildLogRepository;
    private readonly IAuditLogRepository _auditLogRepository;
    private readonly IBackOfficeSecurityAccessor _backOfficeSecurityAccessor;
    private readonly IUmbracoContextFactory _umbracoContextFactory;
    private readonly IStore _store;
    private readonly BuilderCollection _builderCollection;
    private readonly TransformerCollection _transformerCollection;
    private readonly PostBuildActionCollection _postBuildActionCollection;

    public BuildService(
        ISiteRepository siteRepository, ISiteGroupRepository siteGroupRepository, IBuildRepository buildRepository,
        IBuildLogRepository buildLogRepository, IAuditLogRepository auditLogRepository,
        IBackOfficeSecurityAccessor backOfficeSecurityAccessor, IUmbracoContextFactory umbracoContextFactory, IStore store,
        BuilderCollection builderCollection, TransformerCollection transformerCollection, PostBuildActionCollection postBuildActionCollection)
    {
        _siteRepository = siteRepository;
        _siteGroupRepository = siteGroupRepository;
        _buildRepository = buildRepository;
        _buildLogRepository = buildLogRepository;
        _auditLogRepository = auditLogRepository;
        _backOfficeSecurityAccessor = backOfficeSecurityAccessor;
        _umbracoContextFactory = umbracoContextFactory;
        _store = store;
        _builderCollection = builderCollection;
        _transformerCollection = transformerCollection;
        _postBuildActionCollection = postBuildActionCollection;
    }

    /// <summary>
    /// An unknown site id does nothing, and no build row is created.
    /// </summary>
    public void BuildSite(int siteId)
    {
        var site = _siteRepository.GetById(siteId);
        if (site == null) return;
        var build = _buildRepository.Insert(new Build() { SiteId = site.Id, Created = DateTime.Now, Status = "Running" });
        _auditLogRepository.Insert(new AuditLog()
        {
            Created = DateTime.Now,
            UserId = _backOfficeSecurityAccessor.BackOfficeSecurity?.CurrentUser?.Id ?? 0,
            SiteId = site.Id,
            Action = "Build",
            ActionId = build.Id,
        });
        // Not awaited: the caller continues while the build runs, and its outcome shows only in
        // the build row and its log.
        Task.Run(() => Run(site, build));
    }

    private async Task Run(Site site, Build build)
    {
        try
        {
            // A background task has no request, so an Umbraco context is created here in order to
            // read published content.
            using var reference = _umbracoContextFactory.EnsureUmbracoContext();
            // Each missing prerequisite throws, and the catch turns that into a log line and a
            // Failed status.
            var root = reference.UmbracoContext.Content?.GetById(site.RootNodeId)
                ?? throw new Exception($"Node {site.RootNodeId} is not published");
            var builder = _builderCollection.FirstOrDefault(x => x.Identifier == site.Builder)
                ?? throw new Exception($"Builder {site.Builder} is not registered");
            var group = _siteGroupRepository.GetById(site.SiteGroupId)
                ?? throw new Exception($"Site group {site.SiteGroupId} does not exist");
            // A transformer applies only if the site selected it and it declares this builder;
            // weights 100 and 50 run as 50, then 100.
            var transformers = _transformerCollection
                .Where(x => site.Transformers.Contains(x.Identifier) && x.ForBuilders.Contains(builder.Identifier))
                .OrderBy(x => x.Weight).ToList();

            var path = _store.GetSiteGroupPath(group, "sites/" + site.Id);
            // Old output is deleted first so that pages removed from the tree leave no stale
            // files; a failure partway leaves only the files built so far.
            foreach (var file in _store.FileList(path)) _store.RemoveFile(Path.Combine(path, file));
            _store.CleanPath(path);

            // Materialized once so the same pages feed both the build loop and the post-build
            // actions.
            var pages = WithDescendants(root).ToList();
            foreach (var page in pages)
            {
                var (file, content) = await builder.Build(page);
                // Pages are built one at a time in tree order, and each transformer receives the
                // previous one's output.
                foreach (var transformer in transformers) content = transformer.Transform(content);
                _store.SaveFile(Path.Combine(path, file), content);
                Log(build, $"Built {page.Name} as {file}");
            }
            // Actions run only after every page is saved, and they receive the build folder and
            // the page list.
            foreach (var action in _postBuildActionCollection.Where(x => site.PostBuildActions.Contains(x.Identifier)))
            {
                action.Run(path, pages);
                Log(build, $"Ran {action.Name}");
            }
            build.Status = "Completed";
        }
        catch (Exception e)
        {
            Log(build, e.Message);
            build.Status = "Failed";
        }
        // Runs after both success and failure, saving the final status onto the build row.
        _buildRepository.Update(build.Id, build);
    }

    /// <summary>
    /// Pre-order walk: a root with children A (which has child A1) and B yields root, A, A1, B.
    /// </summary>
    private static IEnumerable<IPublishedContent> WithDescendants(IPublishedContent page) =>
        page.Children.SelectMany(WithDescendants).Prepend(page);

    private void Log(Build build, string message) =>
        _buildLogRepository.Insert(new BuildLog() { BuildId = build.Id, Created = DateTime.Now, Message = message });
}
