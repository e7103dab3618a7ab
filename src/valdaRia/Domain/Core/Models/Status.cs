namespace valdaRia.Domain.Core.Models
{
    public class Status
    {
        public int Id { get; set; }
        public int StatusId { get; set; }
        /// <summary>
        /// Name of a StatusType member.
        /// </summary>
        public string StatusType { get; set; }
        public string StatusName { get; set; }
    }
}
