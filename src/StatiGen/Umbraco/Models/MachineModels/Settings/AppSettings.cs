namespace StatiGen.Umbraco.Models.MachineModels.Settings;

/// <summary>
/// The "StatiGen" section of the configuration.
/// </summary>
public class AppSettings
{
    public bool UiActive { get; set; }
    public List<string> SiteContentTypes { get; set; } = new();
    /// <summary>
    /// Folder of the store and of the repositories' files.
    /// </summary>
    public string StorePath { get; set; } = "StatiGen";
}
