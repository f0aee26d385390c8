/*
 * Builds the not-found error for a solution, which is looked up by task id.
 */
namespace DordeTro.Errors;

using PELVAVIOAuthService.Results;

public static class TaskSolutionErrors
{
    public static Error NotFound(int taskId) => Error.NotFound(
        code: "TaskSolution.NotFound",
        description: $"The task solution with the TaskId = '{taskId}' was not found");
}
