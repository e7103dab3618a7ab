namespace valdaRia.Core.Domain.ViewModels
{
    /// <summary>
    /// A file sent with a form.
    /// </summary>
    public class UploadFile
    {
        public string FileName { get; set; }
    }
}
