/*
 * A version number with its creation time; Id is the key by convention.
 */
namespace valdaRia.Domain.Core.Models
{
    public class Version
    {
        public int Id { get; set; }
        public string VersionNumber { get; set; }
        public DateTime DateCreated { get; set; }
    }
}
