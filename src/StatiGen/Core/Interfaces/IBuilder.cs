using Umbraco.Cms.Core.Models.PublishedContent;

namespace StatiGen.Core.Interfaces;

/// <summary>
/// Turns a page into a file: its path relative to the build folder, and its content.
/// </summary>
public interface IBuilder
{
    Guid Identifier { get; }
    string Name { get; }
    Task<(string Path, string Content)> Build(IPublishedContent page);
}
