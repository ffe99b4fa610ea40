/*
 * Serializable user group reference whose properties map to the lowercase JSON names id, alias and
 * name.
 */
namespace StatiGen.Umbraco.Models.Permissions;
using Newtonsoft.Json;

public class Group
{
    [JsonProperty("id")]
    public int Id { get; set; }
    [JsonProperty("alias")]
    public string Alias { get; set; } = string.Empty;
    [JsonProperty("name")]
    public string Name { get; set; } = string.Empty;
}
