/*
 * Holds a site's configuration: the published node whose subtree is built, and the Guids of the
 * builder, transformers, post-build actions and deployer chosen for it.
 */
namespace StatiGen.Core.Models.Data;
using Newtonsoft.Json;

public class Site
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public int SiteGroupId { get; set; }
    public int RootNodeId { get; set; }
    public Guid Builder { get; set; }
    public List<Guid> Transformers { get; set; } = new();
    public List<Guid> PostBuildActions { get; set; } = new();
    public Guid Deployer { get; set; }
    /// <summary>
    /// Keys are deployer option names, such as path for FolderDeployer.
    /// </summary>
    public Dictionary<string, string> DeployerOptions { get; set; } = new();

    /// <summary>
    /// A detached copy of the site as it is stored.
    /// </summary>
    public Site ToSave() => JsonConvert.DeserializeObject<Site>(JsonConvert.SerializeObject(this))!;
}
