/*
 * Builds the not-found error for a task template, with its code and a message that includes the
 * id.
 */
namespace DordeTro.Errors;

using PELVAVIOAuthService.Results;

public static class TaskTemplateErrors
{
    public static Error NotFound(int taskTemplateId) => Error.NotFound(
        code: "TaskTemplate.NotFound",
        description: $"The task template with the Id = '{taskTemplateId}' was not found");
}
