/*
 * One message written during a deploy, linked to it by DeployId.
 */
namespace StatiGen.Core.Models.Data;

public class DeployLog
{
    public int Id { get; set; }
    public int DeployId { get; set; }
    public DateTime Created { get; set; }
    public string Message { get; set; } = string.Empty;
}
