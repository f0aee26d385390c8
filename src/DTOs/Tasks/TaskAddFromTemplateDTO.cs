/*
 * A required list of tasks to create, each shaped like a single task creation request.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace DordeTro.DTOs.Tasks
{
    public class TaskAddFromTemplateDTO
    {
        public required List<TaskAddDTO> Tasks { get; set; }

    }
}
