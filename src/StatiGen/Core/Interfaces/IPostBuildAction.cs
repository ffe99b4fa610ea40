using Umbraco.Cms.Core.Models.PublishedContent;

namespace StatiGen.Core.Interfaces;

/// <summary>
/// Runs after a build over its folder and the pages built into it.
/// </summary>
public interface IPostBuildAction
{
    Guid Identifier { get; }
    string Name { get; }
    void Run(string path, List<IPublishedContent> pages);
}
