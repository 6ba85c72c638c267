/*
 * Declares Edm Int32 as its value type and inherits all node handling from the base visitor.
 */
using Microsoft.OData.Edm;

namespace WebServices.Services.OData.Filter.Visitors
{
    class Int32QueryNodeVisitor : ValueQueryNodeVisitor<int>
    {
        protected override IEdmType TypeDefinition { get; } =
            EdmCoreModel.Instance.GetPrimitiveType(EdmPrimitiveTypeKind.Int32);
    }
}
