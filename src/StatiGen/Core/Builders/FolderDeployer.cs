namespace StatiGen.Core.Builders;
using StatiGen.Core.Interfaces;
using StatiGen.Core.Store;

/// <summary>
/// Writes each file at its relative path under the folder of the option "path".
/// </summary>
public class FolderDeployer : IDeployer
{
    private readonly IStore _store;

    public FolderDeployer(IStore store)
    {
        _store = store;
    }

    public Guid Identifier => new("e1d2c3b4-a5f6-4789-9abc-def012345678");
    public string Name => "Folder";
    public List<string> OptionListMandatory => new() { "path" };
    public List<string> OptionListOptional => new();

    public void Deploy(string file, string content, Dictionary<string, string> options) =>
        _store.SaveFile(Path.Combine(options["path"], file), content);
}
