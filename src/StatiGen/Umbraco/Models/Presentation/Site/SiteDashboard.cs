namespace StatiGen.Umbraco.Models.Presentation.Site;
using StatiGen.Core.Models.Data;

/// <summary>
/// A site with its latest builds and deployments, for the dashboard.
/// </summary>
public class SiteDashboard : StatiGen.Core.Models.Data.Site
{
    public List<Build> LatestBuilds { get; set; } = new();
    public List<Deploy> LatestDeployments { get; set; } = new();
}
