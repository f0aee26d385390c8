/*
 * Pairs an Id with one TaskAddDTO in a batch reply.
 */
using System.Threading.Tasks;

namespace DordeTro.DTOs.Tasks
{
    public class BatchResponseDTO
    {
        public int Id { get; set; }
        public TaskAddDTO Task { get; set; }

    }
}
