namespace StatiGen.Core.Interfaces;

/// <summary>
/// Sends a file, by its path relative to the build folder, out with the site's options.
/// </summary>
public interface IDeployer
{
    Guid Identifier { get; }
    string Name { get; }
    List<string> OptionListMandatory { get; }
    List<string> OptionListOptional { get; }
    void Deploy(string file, string content, Dictionary<string, string> options);
}
