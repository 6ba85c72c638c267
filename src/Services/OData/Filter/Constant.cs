/*
 * A filter operand that returns the same value for every record, ignoring the file entry and
 * record it is given.
 */
using Belrelor;

namespace WebServices.Services.OData.Filter
{
    public sealed class Constant<T> : IPilotProcessor<T>
    {
        public Constant(T value)
        {
            Value = value;
        }

        public T Value { get; }

        public T Process(FileEntry fileEntry, ManagedMMD recordMMD)
        {
            return Value;
        }

        object IPilotProcessor.Process(FileEntry fileEntry, ManagedMMD recordMMD)
        {
            return Value;
        }
    }
}
