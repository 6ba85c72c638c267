/*
 * Declares Edm Int32 as its value type and compiles integer property references into processors
 * that read the record's number; constants and conversions are handled by the base visitor.
 */
using Microsoft.OData.Edm;
using Microsoft.OData.UriParser;

namespace WebServices.Services.OData.Filter.Visitors
{
    class Int32QueryNodeVisitor : ValueQueryNodeVisitor<int>
    {
        protected override IEdmType TypeDefinition { get; } =
            EdmCoreModel.Instance.GetPrimitiveType(EdmPrimitiveTypeKind.Int32);

        public override IPilotProcessor<int> Visit(SingleValuePropertyAccessNode nodeIn)
        {
            return new ProcessorDelegate<int>((fe, r) =>
            {
                // Elastic fields hold the number as text; fixed fields are read by their byte
                // width, and any other width or an unknown property gives 0.
                if (fe.ElasticProperties.TryGetValue(nodeIn.Property.Name, out ElasticFieldDef elasticPropertyDef))
                {
                    return r.GetField32(elasticPropertyDef.Index);
                }
                if (fe.FixedProperties.TryGetValue(nodeIn.Property.Name, out FixedFieldDef fixedPropertyDef))
                {
                    switch (fixedPropertyDef.FieldSize)
                    {
                        case 1: return r.GetFixedField8(fixedPropertyDef.Offset);
                        case 2: return r.GetFixedField16(fixedPropertyDef.Offset);
                        case 4: return r.GetFixedField32(fixedPropertyDef.Offset);
                    }
                }
                return 0;
            });
        }
    }
}
