namespace StatiGen.Core.Models.Data;

public class Deploy
{
    public int Id { get; set; }
    public int SiteId { get; set; }
    public DateTime Created { get; set; }
    /// <summary>
    /// "Running", "Completed" or "Failed".
    /// </summary>
    public string Status { get; set; } = string.Empty;
}
