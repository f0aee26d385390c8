/*
 * Plain data carrier for category details received from an external service, including a
 * total-calculation flag.
 */
namespace DordeTro.External.DTOs
{
    public class CategoryInfoDto
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string ListValue { get; set; }
        public string Value { get; set; }
        public bool CalculateTotal { get; set; }
    }
}
