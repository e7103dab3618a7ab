/*
 * A language with code, name and active flag; LanguageId is its key by EF's naming convention.
 */
namespace valdaRia.Domain.Core.Models
{
    public class Language
    {
        public long LanguageId { get; set; }
        public string LanguageCode { get; set; }
        public string LanguageName { get; set; }
        public bool IsActice { get; set; }
    }
}
