/*
 * Sets the finished flag of the activity with this Id.
 */
namespace DordeTro.DTOs.Tasks
{
    public class UpdateFinishActivityDTO
    {
        public int Id { get; set; }
        public bool IsFinished { get; set; }
    }
}
