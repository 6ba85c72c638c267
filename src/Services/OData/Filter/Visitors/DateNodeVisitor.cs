/*
 * Compiles a date property reference into a processor that reads a Date from each record, for the
 * date comparisons built by the boolean visitor.
 */
using System;
using Microsoft.OData.Edm;
using Microsoft.OData.UriParser;
using Belrelor;

namespace WebServices.Services.OData.Filter.Visitors
{
    class DateNodeVisitor : ValueQueryNodeVisitor<Date>
    {
        public override IPilotProcessor<Date> Visit(ResourceRangeVariableReferenceNode nodeIn)
        {
            return base.Visit(nodeIn);
        }

        public override IPilotProcessor<Date> Visit(SingleValuePropertyAccessNode nodeIn)
        {
            return new ProcessorDelegate<Date>((fe, r) =>
            {
                ElasticFieldDef elasticPropertyDef;
                // The elastic property table is checked first; these fields hold text, which
                // Date.TryParse must accept, and text it rejects falls through to the default
                // Date.
                if (fe.ElasticProperties.TryGetValue(nodeIn.Property.Name, out elasticPropertyDef))
                {
                    Date parsedDate;
                    if (Date.TryParse(r.GetFieldString(elasticPropertyDef.Index), out parsedDate))
                    {
                        return parsedDate;
                    }
                }
                else
                {
                    FixedFieldDef fixedPropertyDef;
                    if (fe.FixedProperties.TryGetValue(nodeIn.Property.Name, out fixedPropertyDef))
                    {
                        // Fixed fields hold a 16-bit count of days after 1 January 1900, so 0
                        // gives that day and 31 gives 1 February 1900.
                        var d = r.GetFixedField16(fixedPropertyDef.Offset);
                        var date = new DateTime(1900, 1, 1);
                        var ts = TimeSpan.FromDays(d);
                        Date newDate = date + ts;
                        return newDate;
                    }
                }

                // A missing property or unparseable text yields the default Date, which then takes
                // part in comparisons like any other date.
                return new Date();
            });
        }

        protected override IEdmType TypeDefinition { get; } = EdmCoreModel
            .Instance.GetPrimitiveType(EdmPrimitiveTypeKind.Date);
    }
}
