/*
 * A value in a parent-child list of types; a null ParentId means the entry has no parent.
 */
namespace valdaRia.Domain.Core.Models
{
    public class MasterType
    {
        public int Id { get; set; }
        public int? ParentId { get; set; }
        public string Value { get; set; }
        public bool IsActive { get; set; }
    }
}
