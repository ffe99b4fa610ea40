/*
 * Registers the plugin's services with Umbraco: settings, the file store, the JSON repositories
 * and the build, deploy and pending-change services as singletons, plus one built-in
 * implementation in each of the four extension collections.
 */
using Microsoft.Extensions.DependencyInjection;
using StatiGen.Core.Builders;
using StatiGen.Core.Repositories;
using StatiGen.Core.Services;
using StatiGen.Core.Store;
using StatiGen.Umbraco.Services.Permissions;
using Umbraco.Cms.Core.Composing;
using Umbraco.Cms.Core.DependencyInjection;

namespace StatiGen.Umbraco;

public class StatiGenComposer : IComposer
{
    public void Compose(IUmbracoBuilder builder)
    {
        // Supplies the IHttpClientFactory that HtmlBuilder uses to fetch pages.
        builder.Services.AddHttpClient();
        builder.Services.AddSingleton<ISettingsService, SettingsService>();
        builder.Services.AddSingleton<IStore, FileStore>();
        // As singletons, each repository and the lock that guards its JSON file are shared by
        // every service that uses it.
        builder.Services.AddSingleton<ISiteRepository, SiteRepository>();
        builder.Services.AddSingleton<ISiteGroupRepository, SiteGroupRepository>();
        builder.Services.AddSingleton<IBuildRepository, BuildRepository>();
        builder.Services.AddSingleton<IBuildLogRepository, BuildLogRepository>();
        builder.Services.AddSingleton<IDeployRepository, DeployRepository>();
        builder.Services.AddSingleton<IDeployLogRepository, DeployLogRepository>();
        builder.Services.AddSingleton<IAuditLogRepository, AuditLogRepository>();
        builder.Services.AddSingleton<IPermissionRepository, PermissionRepository>();
        builder.Services.AddSingleton<IBuildService, BuildService>();
        builder.Services.AddSingleton<IDeployService, DeployService>();
        builder.Services.AddSingleton<IPendingChangeService, PendingChangeService>();
        // A site's Builder, Transformers, PostBuildActions and Deployer Guids must match the
        // Identifier of a type added here, or that part is never used.
        builder.WithCollectionBuilder<BuilderCollectionBuilder>().Add<HtmlBuilder>();
        builder.WithCollectionBuilder<TransformerCollectionBuilder>().Add<MinifyHtmlTransformer>();
        builder.WithCollectionBuilder<PostBuildActionCollectionBuilder>().Add<SitemapPostBuildAction>();
        builder.WithCollectionBuilder<DeployerCollectionBuilder>().Add<FolderDeployer>();
    }
}
