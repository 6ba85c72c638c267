/*
 * A typed per-record processor, covariant in T, that hides the non-generic Process returning
 * object.
 */
using Belrelor;

namespace WebServices.Services.OData.Filter
{
    public interface IPilotProcessor<out T> : IPilotProcessor
    {
        new T Process(FileEntry fileEntry, ManagedMMD recordMMD);
    }
}
