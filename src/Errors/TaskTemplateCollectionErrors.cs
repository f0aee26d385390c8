/*
 * Builds the not-found error for a task template collection, with a code and a message that
 * includes the id.
 */
namespace DordeTro.Errors;

using PELVAVIOAuthService.Results;

public static class TaskTemplateCollectionErrors
{
    public static Error NotFound(int taskTemplateCollectionId) => Error.NotFound(
        code: "TaskTemplateCollection.NotFound",
        description: $"The task template collection with the Id = '{taskTemplateCollectionId}' was not found");
}
