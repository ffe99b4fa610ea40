/*
 * Records that a user started a build or deploy of a site; ActionId holds the id of that Build or
 * Deploy row.
 */
namespace StatiGen.Core.Models.Data;

public class AuditLog
{
    public int Id { get; set; }
    public DateTime Created { get; set; }
    public int UserId { get; set; }
    public int SiteId { get; set; }
    public string Action { get; set; } = string.Empty;
    public int ActionId { get; set; }
    public string Message { get; set; } = string.Empty;
}
