/*
 * Reduces enum operands to long values so the boolean visitor can test flags with a bitwise and.
 * Property references compile into processors that decode the record's stored field, as text codes
 * from elastic fields or as integers from fixed fields of width 1, 2, 4 or 6. Constants are read
 * from an ODataEnumValue holding a number, from a boxed integer, from member names in the literal
 * text, or from a numeric string, tried in that order.
 */
using System;
using System.Linq;
using Microsoft.OData;
using Microsoft.OData.Edm;
using Microsoft.OData.UriParser;
using Belrelor;
using SingleValueNode = Microsoft.OData.UriParser.SingleValueNode;

namespace WebServices.Services.OData.Filter.Visitors
{
    class EnumQueryNodeVisitor : ValueQueryNodeVisitor<long>
    {
        /// <summary>
        /// The enum type is given per instance, since each enum property has its own members.
        /// </summary>
        public EnumQueryNodeVisitor(EdmEnumType enumType)
        {
            TypeDefinition = enumType;
        }

        protected override IEdmType TypeDefinition { get; }

        public override IPilotProcessor<long> Visit(ResourceRangeVariableReferenceNode nodeIn)
        {
            return base.Visit(nodeIn);
        }

        public override IPilotProcessor<long> Visit(SingleValuePropertyAccessNode nodeIn)
        {
            return new ProcessorDelegate<long>((fe, r) =>
            {
                ElasticFieldDef elasticPropertyDef;
                int b;
                if (fe.ElasticProperties.TryGetValue(nodeIn.Property.Name, out elasticPropertyDef))
                {
                    var s = r.GetFieldString(elasticPropertyDef.Index);
                    // Flag values are stored as comma-separated one-character codes, each naming a
                    // bit: digits give their own number, letters give 10 for A, 11 for B and so
                    // on, up to 35 for Z. For example "1,B" gives 1 << 1 | 1 << 11 = 2 | 2048 =
                    // 2050; tokens longer than one character are skipped.
                    if (elasticPropertyDef.EnumType.IsFlags)
                        return s.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                            .Where(f => f.Length == 1 && char.IsLetterOrDigit(f[0]))
                            .Select(f =>
                            {
                                int v;
                                return 1L << (int.TryParse(f, out v) ? v : char.ToUpper(f[0]) - 'A' + 0xa);
                            })
                            .Aggregate(0L, (a, i) => a | i);
                    // A non-flag value is a single code read the same way: "7" gives 7 and "c"
                    // gives 12; any other text falls through to 0.
                    if (s.Length == 1 && char.IsLetterOrDigit(s[0]))
                        return int.TryParse(s, out b) ? b : char.ToUpper(s[0]) - 'A' + 0xa;
                }
                else
                {
                    FixedFieldDef fixedPropertyDef;
                    if (fe.FixedProperties.TryGetValue(nodeIn.Property.Name, out fixedPropertyDef))
                    {
                        // Fixed fields are read by their byte width with the matching accessor; a
                        // width of 6 uses the 64-bit read, and any width not listed gives 0.
                        if (fixedPropertyDef.FieldSize == 1)
                        {
                            return r.GetFixedField8(fixedPropertyDef.Offset);
                        }

                        if (fixedPropertyDef.FieldSize == 2)
                        {
                            return r.GetFixedField16(fixedPropertyDef.Offset);
                        }

                        if (fixedPropertyDef.FieldSize == 4)
                        {
                            return r.GetFixedField32(fixedPropertyDef.Offset);
                        }

                        if (fixedPropertyDef.FieldSize == 6)
                        {
                            return (long)r.GetFixedField64(fixedPropertyDef.Offset);
                        }
                    }
                }

                // Zero is the result for an unknown property or unreadable text, so a Has test
                // against it is false.
                return 0L;
            });
        }

        public override IPilotProcessor<long> Visit(ConstantNode nodeIn)
        {
            // An enum value whose text is a plain number is taken directly.
            if (nodeIn.Value is ODataEnumValue val && long.TryParse(val.Value, out long numVal))
                return new Constant<long>(numVal);
            // Boxed integer constants of each listed width are widened to long.
            switch (nodeIn.Value)
            {
                case long l:
                    return new Constant<long>(l);
                case int i:
                    return new Constant<long>(i);
                case short s:
                    return new Constant<long>(s);
                case byte bs:
                    return new Constant<long>(bs);
            }

            // Otherwise the member names, without the literal's type prefix and quotes, are split
            // on commas and each part is matched to a member by exact, case-sensitive name; names
            // that match nothing are dropped. With members Red = 1 and Blue = 4, "Red,Blue" gives 5.
            if (((SingleValueNode) nodeIn).TypeReference.Definition is EdmEnumType enumType)
                return new Constant<long>(
                    ((nodeIn.Value as ODataEnumValue)?.Value ?? nodeIn.LiteralText).Split(',')
                        .Select(t => enumType.Members.FirstOrDefault(m => m.Name == t))
                        .Where(m => m != null)
                        .Aggregate(0L, (a, m) => a | m.Value.Value)
                );
            // Last, a string constant holding a number is parsed, and anything else goes to the
            // base class.
            if (nodeIn.Value is string s2 && long.TryParse(s2, out numVal))
                return new Constant<long>(numVal);
            return base.Visit(nodeIn);
        }
    }
}
