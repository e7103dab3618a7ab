/*
 * Links a user to a product and a section name, with a nullable active flag and audit fields. A
 * null IsActive is neither true nor false, so readers must pick a meaning.
 */
namespace valdaRia.Domain.Core.Models
{
    public class UserAuthorization
    {
        public int Id { get; set; }
        public string UserId { get; set; }
        public string ProductCode { get; set; }
        public string SectionName { get; set; }
        public bool? IsActive { get; set; }
        public DateTime DateCreated { get; set; }
        public string CreatedBy { get; set; }
        public DateTime? DateModified { get; set; }
        public string ModifiedBy { get; set; }
    }
}
