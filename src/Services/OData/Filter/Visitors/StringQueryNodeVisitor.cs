/*
 * Compiles string filter operands: a property reads the record's text, and a constant is the
 * parsed value of the literal, without its quotes.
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
        public override IPilotProcessor<string> Visit(SingleValuePropertyAccessNode nodeIn)
        {
            return new ProcessorDelegate<string>((fe, r) =>
            {
                // Elastic fields give their first subfield, fixed fields the text at their offset.
                if (fe.ElasticProperties.TryGetValue(nodeIn.Property.Name, out ElasticFieldDef elasticPropertyDef))
                {
                    return r.GetFieldString(elasticPropertyDef.Index);
                }
                if (fe.FixedProperties.TryGetValue(nodeIn.Property.Name, out FixedFieldDef fixedPropertyDef))
                {
                    return r.GetFixedString(fixedPropertyDef.Offset, fixedPropertyDef.FieldSize);
                }
                return null;
            });
        }

        protected override IEdmType TypeDefinition { get; } = EdmCoreModel
            .Instance.GetPrimitiveType(EdmPrimitiveTypeKind.String);
    }
}
