/*
 * Compiles string filter operands; constants keep the raw literal text as written in the filter
 * rather than the parsed value.
 */
using System;
using Microsoft.OData;
using Microsoft.OData.Edm;
using Microsoft.OData.UriParser;
using Belrelor;


namespace WebServices.Services.OData.Filter.Visitors
{
    class StringQueryNodeVisitor : RefQueryNodeVisitor<string>
    {
        public override IPilotProcessor<string> Visit(ConstantNode nodeIn)
        {
            return new Constant<string>(nodeIn.LiteralText);
        }

        protected override IEdmType TypeDefinition { get; } = EdmCoreModel
            .Instance.GetPrimitiveType(EdmPrimitiveTypeKind.String);
    }
}
