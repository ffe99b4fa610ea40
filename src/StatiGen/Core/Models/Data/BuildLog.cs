/*
 * One message written during a build, linked to it by BuildId.
 */
namespace StatiGen.Core.Models.Data;

public class BuildLog
{
    public int Id { get; set; }
    public int BuildId { get; set; }
    public DateTime Created { get; set; }
    public string Message { get; set; } = string.Empty;
}
