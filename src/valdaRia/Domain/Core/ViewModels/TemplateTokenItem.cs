/*
 * Holds one settable string, Token, with no logic or checks.
 */
namespace valdaRia.Domain.Core.ViewModels
{
    public class TemplateTokenItem
    {
        public string Token { get; set; }
    }
}
