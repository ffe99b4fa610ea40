namespace StatiGen.Umbraco.Models.Permissions;
using Newtonsoft.Json;

/// <summary>
/// The rights a user group has, on site groups and sites keyed by their id.
/// </summary>
public class Permissions
{
    [JsonProperty("id")]
    public int Id { get; set; }
    [JsonProperty("usergroupid")]
    public int UserGroupId { get; set; }
    [JsonProperty("active")]
    public bool Active { get; set; }
    [JsonProperty("managepermissions")]
    public bool ManagePermissions { get; set; }
    [JsonProperty("createsitegroup")]
    public bool CreateSiteGroup { get; set; }
    [JsonProperty("groups")]
    public Dictionary<string, SiteGroupPermission> Groups { get; set; } = new();
    [JsonProperty("sites")]
    public Dictionary<string, SitePermission> Sites { get; set; } = new();
}
