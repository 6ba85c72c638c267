/*
 * Visitor bases that turn OData filter nodes into per-record processors, one for value types and
 * one for reference types.
 */
using Microsoft.OData.UriParser;
using Belrelor;
using System;

namespace WebServices.Services.OData.Filter.Visitors
{
    abstract class ValueQueryNodeVisitor<T> : QueryNodeVisitor<IPilotProcessor<T>> where T : struct
    {
        protected abstract Microsoft.OData.Edm.IEdmType TypeDefinition { get; }
        public override IPilotProcessor<T> Visit(ConvertNode nodeIn)
        {
            // Value-type conversions are passed through: the processor of the source node is
            // returned unchanged.
            return nodeIn.Source.Accept(this);
        }

        public override IPilotProcessor<T> Visit(ConstantNode nodeIn)
        {
            // The cast unboxes, so the constant's runtime type must be exactly T, or it throws
            // InvalidCastException.
            return new Constant<T>((T)nodeIn.Value);
        }
    }
    abstract class RefQueryNodeVisitor<T> : QueryNodeVisitor<IPilotProcessor<T>> where T : class
    {
        protected abstract Microsoft.OData.Edm.IEdmType TypeDefinition { get; }

        public override IPilotProcessor<T> Visit(ConvertNode nodeIn)
        {
            IPilotProcessor<T> source = nodeIn.Source.Accept(this);

            // Only a conversion from nullable to non-nullable gets a check, and the wrapper throws
            // on a null result when a record is processed, not when the filter is built.
            if (!nodeIn.TypeReference.IsNullable && nodeIn.Source.TypeReference.IsNullable)
            {
                return ProcessorDelegate.Create<T>((fe, r) =>
                {
                    T result = source.Process(fe, r);
                    if(result == null)
                    {
                        throw new NullReferenceException("Tried to convert a nullable value to an actual value");
                    }
                    return result;
                });
            }

            return source;
        }

        public override IPilotProcessor<T> Visit(ConstantNode nodeIn)
        {
            return new Constant<T>((T)nodeIn.Value);
        }
    }
}
