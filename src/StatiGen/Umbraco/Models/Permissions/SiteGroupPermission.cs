/*
 * Flags for one site group in a user group's Permissions, stored under lowercase JSON names.
 */
namespace StatiGen.Umbraco.Models.Permissions;
using Newtonsoft.Json;

public class SiteGroupPermission
{
    [JsonProperty("display")]
    public bool Display { get; set; }
    [JsonProperty("remove")]
    public bool Remove { get; set; }
    [JsonProperty("edit")]
    public bool Edit { get; set; }
    [JsonProperty("createsite")]
    public bool CreateSite { get; set; }
}
