namespace DordeTro.DTOs.Tasks
{
    /// <summary>
    /// Request of CreateTask, which counts the user's open tasks and reads no member of it.
    /// </summary>
    public class CreateTaskDto
    {
    }
}
