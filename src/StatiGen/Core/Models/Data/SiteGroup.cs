/*
 * A named group of sites; its Id names its folder in the store.
 */
namespace StatiGen.Core.Models.Data;

public class SiteGroup
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
}
