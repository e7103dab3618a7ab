/*
 * Pairs a company's code with its name, with no behaviour.
 */
namespace valdaRia.Core.Domain.ViewModels
{
    public class CompanyViewModel
    {
        public string Code { get; set; }
        public string Name { get; set; }
    }
}
