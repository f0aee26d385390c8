/*
 * Wraps the list of new tasks that TasksMapper.ToEntities turns into entities.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace DordeTro.DTOs.Tasks
{
    public class TaskAddBatchDTO
    {
        public List<TaskAddDTO> Tasks { get; set; }

    }
}
