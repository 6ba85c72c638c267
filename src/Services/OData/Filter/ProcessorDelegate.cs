/*
 * Wraps a function of file entry and record as a filter processor, so computed operands can be
 * built inline. The non-generic Create lets the compiler infer T from the lambda.
 */
using Belrelor;
using System;

namespace WebServices.Services.OData.Filter
{
    public sealed class ProcessorDelegate
    {
        public static IPilotProcessor<T> Create<T>(Func<FileEntry, ManagedMMD, T> process)
        {
            return new ProcessorDelegate<T>(process);
        }
    }

    public sealed class ProcessorDelegate<T> : IPilotProcessor<T>
    {
        private readonly Func<FileEntry, ManagedMMD, T> process;

        public ProcessorDelegate(Func<FileEntry, ManagedMMD, T> process)
        {
            // A null function is rejected at construction instead of failing on the first record.
            this.process = process ?? throw new ArgumentNullException(nameof(process));
        }

        public T Process(FileEntry fileEntry, ManagedMMD recordMMD)
        {
            return process(fileEntry, recordMMD);
        }

        object IPilotProcessor.Process(FileEntry fileEntry, ManagedMMD recordMMD)
        {
            return this.process(fileEntry, recordMMD);
        }
    }
}
