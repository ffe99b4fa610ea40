namespace StatiGen.Core.Store;
using StatiGen.Core.Models.Data;
using StatiGen.Core.Services;

public interface IStore
{
    string GetSiteGroupPath(SiteGroup siteGroup, string path);
    long GetDirectorySize(string path);
    List<string> FileList(string path);
    string ReadFile(string path);
    void SaveFile(string path, string content);
    void RemoveFile(string path);
    void CleanPath(string path);
}

/// <summary>
/// Keeps each site group's files in the folder StorePath/{site group id}/.
/// </summary>
public class FileStore : IStore
{
    private readonly ISettingsService _settingsService;

    public FileStore(ISettingsService settingsService)
    {
        _settingsService = settingsService;
    }

    public string GetSiteGroupPath(SiteGroup siteGroup, string path) =>
        Path.Combine(_settingsService.GetAppSettings().StorePath, siteGroup.Id.ToString(), path);

    public long GetDirectorySize(string path) =>
        new DirectoryInfo(path).EnumerateFiles("*", SearchOption.AllDirectories).Sum(x => x.Length);

    /// <summary>
    /// Paths relative to the folder, '/'-separated; none for a missing folder.
    /// </summary>
    public List<string> FileList(string path) => !Directory.Exists(path) ? new() :
        Directory.EnumerateFiles(path, "*", SearchOption.AllDirectories).Select(x => Path.GetRelativePath(path, x).Replace('\\', '/')).ToList();

    public string ReadFile(string path) => File.ReadAllText(path);

    public void SaveFile(string path, string content)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, content);
    }

    public void RemoveFile(string path) => File.Delete(path);

    /// <summary>
    /// Removes the empty folders in path, and path itself when it is left empty.
    /// </summary>
    public void CleanPath(string path)
    {
        if (!Directory.Exists(path)) return;
        foreach (var directory in Directory.GetDirectories(path)) CleanPath(directory);
        if (!Directory.EnumerateFileSystemEntries(path).Any()) Directory.Delete(path);
    }
}
