/*
 * Flags for one site in a user group's Permissions, including whether its members may build and
 * deploy it; the JSON names are lowercase.
 */
namespace StatiGen.Umbraco.Models.Permissions;
using Newtonsoft.Json;

public class SitePermission
{
    [JsonProperty("display")]
    public bool Display { get; set; }
    [JsonProperty("remove")]
    public bool Remove { get; set; }
    [JsonProperty("edit")]
    public bool Edit { get; set; }
    [JsonProperty("build")]
    public bool Build { get; set; }
    [JsonProperty("deploy")]
    public bool Deploy { get; set; }
}
