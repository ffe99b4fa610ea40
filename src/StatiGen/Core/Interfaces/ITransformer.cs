namespace StatiGen.Core.Interfaces;

/// <summary>
/// Rewrites the files of the builders it is for; lower Weight runs first.
/// </summary>
public interface ITransformer
{
    Guid Identifier { get; }
    string Name { get; }
    List<Guid> ForBuilders { get; }
    int Weight { get; }
    string Transform(string content);
}
