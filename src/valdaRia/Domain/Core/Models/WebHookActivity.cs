/*
 * A webhook event type recorded for one EtaxNo, with an active flag and its creation time.
 */
namespace valdaRia.Domain.Core.Models
{
    public class WebHookActivity
    {
        public int Id { get; set; }
        public string EtaxNo { get; set; }
        public string EventType { get; set; }
        public bool IsActive { get; set; }
        public DateTime DateCreated { get; set; }
    }
}
