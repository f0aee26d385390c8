/*
 * Builds the task errors, each tagged with a stable code and a message that includes the id. A
 * missing task is a NotFound error, while the wrong finished state is a Problem error.
 */
namespace DordeTro.Errors;

using PELVAVIOAuthService.Results;

public static class TaskErrors
{
    public static Error NotFound(int taskId) => Error.NotFound(
        code: "Task.NotFound",
        description: $"The task with the Id = '{taskId}' was not found");

    public static Error AlreadyFinished(int taskId) => Error.Problem(
        code: "Task.AlreadyFinished",
        description: $"The task with the Id = '{taskId}' was already finished");

    public static Error NotFinished(int taskId) => Error.Problem(
        code: "Task.NotFinished",
        description: $"The task with the Id = '{taskId}' is not finished finished");
}
