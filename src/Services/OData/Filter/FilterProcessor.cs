/*
 * Declares processors applied to a FileEntry and a record ManagedMMD; the covariant generic form
 * hides the object-returning Process with one that returns T.
 */
using Newtonsoft.Json.Linq;
using Belrelor;

namespace WebServices.Services.OData.Filter
{
    public interface IPilotProcessor
    {
        object Process(FileEntry fileEntry, ManagedMMD recordMMD);
    }

    public interface IPilotProcessor<out T> : IPilotProcessor
    {
        new T Process(FileEntry fileEntry, ManagedMMD recordMMD);
    }
}
