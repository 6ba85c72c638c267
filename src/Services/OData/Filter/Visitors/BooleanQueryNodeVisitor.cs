/*
 * Turns an OData filter expression tree into a processor that yields a boolean for each record, so
 * the tree is walked once and the result is then evaluated per record. A binary node first
 * compiles both operands into processors, then wraps them in a delegate that runs them and
 * combines their results whenever Process is called with the two record arguments. Boolean
 * operands are compiled recursively by this same visitor, date operands by a new DateNodeVisitor,
 * and enum flag tests by an EnumQueryNodeVisitor built from the left operand's enum type. Any
 * operator and type pairing that no case matches falls through to the base class visit.
 */
using System;
using Microsoft.OData.Edm;
using Microsoft.OData.UriParser;
using Belrelor;

namespace WebServices.Services.OData.Filter.Visitors
{
    /// <summary>
    /// Compiles filter nodes whose result is a boolean, delegating operands of other types to the
    /// date and enum visitors.
    /// </summary>
    internal class BooleanQueryNodeVisitor : ValueQueryNodeVisitor<bool>
    {
        /// <summary>
        /// Declares Edm Boolean as the type of value this visitor yields.
        /// </summary>
        protected override IEdmType TypeDefinition { get; } = EdmCoreModel
            .Instance.GetPrimitiveType(EdmPrimitiveTypeKind.Boolean);

        private readonly PilotODataContext dataContext;

        public BooleanQueryNodeVisitor(PilotODataContext dataContext)
        {
            this.dataContext = dataContext;
        }

        /// <summary>
        /// Aggregated collection properties get the base class handling unchanged.
        /// </summary>
        public override IPilotProcessor<bool> Visit(AggregatedCollectionPropertyNode nodeIn)
        {
            return base.Visit(nodeIn);
        }

        public override IPilotProcessor<bool> Visit(BinaryOperatorNode nodeIn)
        {
        switch (nodeIn.OperatorKind)
        {
            // Both operands are compiled here, outside the delegate, so the tree is visited once
            // and not again for every record.
            case BinaryOperatorKind.Or:
            {
                var left = nodeIn.Left.Accept(this);
                var right = nodeIn.Right.Accept(this);
                    // The || operator short-circuits, so the right processor is not run for a
                    // record where the left one already returns true; the && case below skips it
                    // when the left returns false.
                    return ProcessorDelegate.Create((f, r) => left.Process(f, r) || right.Process(f, r));
            }
            case BinaryOperatorKind.And:
            {
                var left = nodeIn.Left.Accept(this);
                var right = nodeIn.Right.Accept(this);
                    return ProcessorDelegate.Create((f, r) => left.Process(f, r) && right.Process(f, r));
            }
            case BinaryOperatorKind.Equal:
                if (EdmTypeSemantics.IsInt32(nodeIn.Left.TypeReference))
                    return Compare(new Int32QueryNodeVisitor(), nodeIn, (l, rg) => l == rg);
                if (EdmTypeSemantics.IsString(nodeIn.Left.TypeReference))
                    return Compare(new StringQueryNodeVisitor(), nodeIn, (l, rg) => l == rg);
                // Only the left operand's type picks the comparison; the right operand is compiled
                // with the same visitor as the left.
                if (EdmTypeSemantics.IsBoolean(nodeIn.Left.TypeReference))
                {
                    var left = nodeIn.Left.Accept(this);
                    var right = nodeIn.Right.Accept(this);
                    return ProcessorDelegate.Create((f, r) =>
                    {
                        bool l = left.Process(f, r);
                        bool rg = right.Process(f, r);
                        return l == rg;
                    });
                }
                if (EdmTypeSemantics.IsDate(nodeIn.Left.TypeReference))
                {
                    // A fresh DateNodeVisitor is built for each comparison; it compiles both sides
                    // into processors that return Date values.
                    var visitor = new DateNodeVisitor();
                    var left = nodeIn.Left.Accept(visitor);
                    var right = nodeIn.Right.Accept(visitor);
                    return ProcessorDelegate.Create((f, r) =>
                    {
                        Date l = left.Process(f, r);
                        Date rg = right.Process(f, r);
                        return l == rg;
                    });
                }
                // A break leaves the switch and hands the node to base.Visit at the end of the
                // method.
                break;
            case BinaryOperatorKind.NotEqual:
                if (EdmTypeSemantics.IsInt32(nodeIn.Left.TypeReference))
                    return Compare(new Int32QueryNodeVisitor(), nodeIn, (l, rg) => l != rg);
                if (EdmTypeSemantics.IsString(nodeIn.Left.TypeReference))
                    return Compare(new StringQueryNodeVisitor(), nodeIn, (l, rg) => l != rg);
                if (EdmTypeSemantics.IsBoolean(nodeIn.Left.TypeReference))
                {
                    var left = nodeIn.Left.Accept(this);
                    var right = nodeIn.Right.Accept(this);
                    return ProcessorDelegate.Create((f, r) => left.Process(f, r) != right.Process(f, r));
                }
                if (EdmTypeSemantics.IsDate(nodeIn.Left.TypeReference))
                {
                    var visitor = new DateNodeVisitor();
                    var left = nodeIn.Left.Accept(visitor);
                    var right = nodeIn.Right.Accept(visitor);
                    return ProcessorDelegate.Create((f, r) =>
                    {
                        Date l = left.Process(f, r);
                        Date rg = right.Process(f, r);
                        return l != rg;
                    });
                }
                break;
            // Ordering operators are handled here only for integers and dates; for example a
            // string gt has no case of its own and reaches base.Visit.
            case BinaryOperatorKind.GreaterThan:
                if (EdmTypeSemantics.IsInt32(nodeIn.Left.TypeReference))
                    return Compare(new Int32QueryNodeVisitor(), nodeIn, (l, rg) => l > rg);
                if (EdmTypeSemantics.IsDate(nodeIn.Left.TypeReference))
                {
                    var visitor = new DateNodeVisitor();
                    var left = nodeIn.Left.Accept(visitor);
                    var right = nodeIn.Right.Accept(visitor);
                    return ProcessorDelegate.Create((f, r) =>
                    {
                        Date l = left.Process(f, r);
                        Date rg = right.Process(f, r);
                        return l > rg;
                    });
                }
                break;
            case BinaryOperatorKind.GreaterThanOrEqual:
                if (EdmTypeSemantics.IsInt32(nodeIn.Left.TypeReference))
                    return Compare(new Int32QueryNodeVisitor(), nodeIn, (l, rg) => l >= rg);
                if (EdmTypeSemantics.IsDate(nodeIn.Left.TypeReference))
                {
                    var visitor = new DateNodeVisitor();
                    var left = nodeIn.Left.Accept(visitor);
                    var right = nodeIn.Right.Accept(visitor);
                        return ProcessorDelegate.Create((f,r) => left.Process(f, r) >= right.Process(f, r));
                }
                break;
            case BinaryOperatorKind.LessThan:
                if (EdmTypeSemantics.IsInt32(nodeIn.Left.TypeReference))
                    return Compare(new Int32QueryNodeVisitor(), nodeIn, (l, rg) => l < rg);
                if (EdmTypeSemantics.IsDate(nodeIn.Left.TypeReference))
                {
                    var visitor = new DateNodeVisitor();
                    var left = nodeIn.Left.Accept(visitor);
                    var right = nodeIn.Right.Accept(visitor);
                    return ProcessorDelegate.Create((f, r) => left.Process(f, r) < right.Process(f, r));
                }
                break;
            case BinaryOperatorKind.LessThanOrEqual:
                if (EdmTypeSemantics.IsInt32(nodeIn.Left.TypeReference))
                    return Compare(new Int32QueryNodeVisitor(), nodeIn, (l, rg) => l <= rg);
                if (EdmTypeSemantics.IsDate(nodeIn.Left.TypeReference))
                {
                    var visitor = new DateNodeVisitor();
                    var left = nodeIn.Left.Accept(visitor);
                    var right = nodeIn.Right.Accept(visitor);
                        return ProcessorDelegate.Create((f,r) => left.Process(f, r) <= right.Process(f, r));
                }
                break;
            case BinaryOperatorKind.Has:
                // Has on a collection is not handled here and goes to the base class.
                if (EdmTypeSemantics.IsCollection(nodeIn.Left.TypeReference))
                {
                    break;
                }
                if (EdmTypeSemantics.IsEnum(nodeIn.Left.TypeReference))
                {
                    // The enum visitor is given the left operand's enum type so it can resolve
                    // member names in the right-hand literal.
                    var visitor = new EnumQueryNodeVisitor(nodeIn.Left.TypeReference.Definition as EdmEnumType);
                    var left = nodeIn.Left.Accept(visitor);
                    var right = nodeIn.Right.Accept(visitor);
                    return ProcessorDelegate.Create((fe, r) =>
                    {
                        long l = left.Process(fe, r);
                        long rg = right.Process(fe, r);
                        // True when every bit of the right operand is set: a value of 5 (bits 1
                        // and 4) with a right operand of 4 gives 5 & 4 = 4, so true; with 2 it
                        // gives 0, so false; with 6 it gives 4, not 6, so false.
                        return (l & rg) == rg;
                    });
                }
                break;
        }
        // Reached by every case that breaks and by operators this switch does not list.
        return base.Visit(nodeIn);
        }

        /// <summary>
        /// Compiles both operands with the visitor of their type and compares their values for
        /// each record.
        /// </summary>
        private static IPilotProcessor<bool> Compare<T>(QueryNodeVisitor<IPilotProcessor<T>> visitor, BinaryOperatorNode nodeIn, Func<T, T, bool> compare)
        {
            var left = nodeIn.Left.Accept(visitor);
            var right = nodeIn.Right.Accept(visitor);
            return ProcessorDelegate.Create((f, r) => compare(left.Process(f, r), right.Process(f, r)));
        }

        public override IPilotProcessor<bool> Visit(ConstantNode nodeIn)
        {
            // The constant's value is cast straight to bool, so a literal that is not a boolean
            // throws here, at compile time rather than per record.
            return new Constant<bool>((bool)nodeIn.Value);
        }
    }
}
