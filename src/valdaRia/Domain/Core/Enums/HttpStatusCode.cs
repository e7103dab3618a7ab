namespace valdaRia.Domain.Core.Enums
{
    /// <summary>
    /// HTTP-style status carried by a response model, with the numbers of the HTTP codes.
    /// </summary>
    public enum HttpStatusCode
    {
        OK = 200,
        NotImplemented = 501
    }
}
