/*
 * Collapses each run of white space that lies between a > and the next < in the builder's output,
 * so a closing p tag, a newline, spaces and an opening p tag become adjacent tags.
 */
namespace StatiGen.Core.Builders;
using System.Text.RegularExpressions;
using StatiGen.Core.Interfaces;

/// <summary>
/// Removes the white space between tags.
/// </summary>
public class MinifyHtmlTransformer : ITransformer
{
    public Guid Identifier => new("8a2e6b4d-1c3f-4e5a-b7d9-0f1e2d3c4b5a");
    public string Name => "Minify HTML";
    public List<Guid> ForBuilders => new() { HtmlBuilder.Key };
    public int Weight => 100;

    public string Transform(string content) => Regex.Replace(content, @">\s+<", "><");
}
