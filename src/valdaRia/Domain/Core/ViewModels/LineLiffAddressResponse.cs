using valdaRia.Domain.Core.Models;
using HttpStatusCode = valdaRia.Domain.Core.Enums.HttpStatusCode;

namespace valdaRia.Domain.Core.ViewModels
{
    /// <summary>
    /// Result of saving a LINE LIFF address: the saved address with status OK, or a failure
    /// status and message.
    /// </summary>
    public class LineLiffAddressResponse
    {
        public LineLiffAddressResponse(LineLiffAddress address)
        {
            Address = address;
            StatusCode = HttpStatusCode.OK;
        }

        public LineLiffAddressResponse(HttpStatusCode statusCode, string message)
        {
            StatusCode = statusCode;
            Message = message;
        }

        public HttpStatusCode StatusCode { get; set; }
        public string Message { get; set; }
        public LineLiffAddress Address { get; set; }
    }
}
