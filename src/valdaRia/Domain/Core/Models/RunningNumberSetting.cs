/*
 * For one company and document code, holds the prefix and the last number issued, plus an active
 * flag. Because EndNumber is an int, it tops out at 2,147,483,647.
 */
namespace valdaRia.Domain.Core.Models
{
    public class RunningNumberSetting
    {
        public int Id { get; set; }
        public string CompanyCode { get; set; }
        public string DocumentCode { get; set; }
        public string Prefix { get; set; }
        /// <summary>
        /// Last number issued.
        /// </summary>
        public int EndNumber { get; set; }
        public bool IsActive { get; set; }
        public DateTime DateCreated { get; set; }
    }
}
