namespace valdaRia.Core.Domain.Models
{
    /// <summary>
    /// Settings the host binds with services.Configure&lt;AppSettings&gt;(...).
    /// </summary>
    public class AppSettings
    {
        /// <summary>Name of the environment; new conversation ids are issued per environment.</summary>
        public string Environment { get; set; }
    }
}
