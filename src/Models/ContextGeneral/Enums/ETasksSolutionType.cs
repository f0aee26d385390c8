namespace PELVAVIOTasksDB.Models.ContextGeneral.Enums;

/// <summary>
/// Ids of the solution types that finishing a task stores files for.
/// </summary>
public enum ETasksSolutionType
{
    File = 1,
    TaskAttachment
}
