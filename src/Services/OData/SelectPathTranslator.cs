/*
 * Builds the value of one selected or expanded property of a loaded record by walking its path.
 * StartSelectPathTranslator turns the first segment into a NavPropPathTranslator or a
 * PropertyPathTranslator. That translator's RunInContext then looks the segment name up in the
 * file entry's field and relation tables. Plain fields become ready values at once, while
 * relations and complex fields become deferred properties whose Finish callback runs later with a
 * writer.
 */
using Microsoft.OData;
using Microsoft.OData.Edm;
using Microsoft.OData.UriParser;
using Belrelor;
using System;
using System.Dynamic;
using WebServices.Native;
using WebServices.Services.OData.Filter;

namespace WebServices.Services.OData
{
    /// <summary>
    /// All translators in one path share the same file entry, context and record, passed on from
    /// the start translator.
    /// </summary>
    abstract class SelectPathTranslator : PathSegmentTranslator<SelectPathTranslator>
    {
        protected readonly FileEntry fileEntry;
        protected readonly PilotODataContext context;
        protected readonly ManagedMMD recordMMD;

        public SelectPathTranslator(FileEntry fileEntry, PilotODataContext context, ManagedMMD recordMMD)
        {
            this.fileEntry = fileEntry;
            this.context = context;
            this.recordMMD = recordMMD;
        }

        public abstract EntityProperty RunInContext(SelectExpandClause selectExpand, FilterClause filter, int? subIndex);
    }

    class StartSelectPathTranslator : SelectPathTranslator
    {
        public StartSelectPathTranslator(FileEntry fileEntry, PilotODataContext context, ManagedMMD recordMMD)
            : base(fileEntry, context, recordMMD)
        { }

        public override EntityProperty RunInContext(SelectExpandClause selectExpand, FilterClause filter, int? subIndex)
        {
            // An empty path has no property to build.
            throw new InvalidOperationException("Can not run with no path.");
        }

        public override SelectPathTranslator Translate(NavigationPropertySegment segment)
        {
            return new NavPropPathTranslator(segment, this.fileEntry, this.context, this.recordMMD);
        }

        public override SelectPathTranslator Translate(PropertySegment segment)
        {
            return new PropertyPathTranslator(segment, this.fileEntry, this.context, this.recordMMD);
        }
    }

    class NavPropPathTranslator : SelectPathTranslator
    {
        private readonly NavigationPropertySegment segment;

        public NavPropPathTranslator(NavigationPropertySegment segment, FileEntry fileEntry, PilotODataContext context, ManagedMMD recordMMD)
            : base(fileEntry, context, recordMMD)
        {
            this.segment = segment;
        }

        public override EntityProperty RunInContext(SelectExpandClause selectExpand, FilterClause filter, int? subIndex)
        {
            // A navigation name is tried as a relation first and then as a complex field; an
            // unknown name yields null.
            if (this.fileEntry.RelationProperties.TryGetValue(this.segment.Identifier, out RelationDef relationProperty))
            {
                // Each deferred property gets its own EntityItem, so the nested $select/$expand
                // and $filter apply only to the related or complex values.
                var entityItem = new EntityItem() { SelectExpand = selectExpand };
                entityItem.SetFilterClause(filter, this.context);
                // Finish reads the record only when it is invoked, so it must run while the record
                // behind recordMMD is still loaded.
                return new EntityDeferredProperty
                {
                    Finish = (writer) => FieldBuilder.MakeRelationProp(writer, this.context, this.recordMMD, relationProperty, entityItem, subIndex),
                };
            }
            if (this.fileEntry.ComplexFields.TryGetValue(this.segment.Identifier, out ComplexTypeDef complexTypeDef))
            {
                var entityItem = new EntityItem() { SelectExpand = selectExpand };
                entityItem.SetFilterClause(filter, this.context);
                //write complex
                return new EntityDeferredProperty
                {
                    Finish = (writer) => FieldBuilder.MakeComplexProp(writer, this.context, this.recordMMD, this.fileEntry, complexTypeDef, entityItem),
                };
            }
            return null;
        }
    }

    class PropertyPathTranslator : SelectPathTranslator
    {
        private readonly PropertySegment segment;

        public PropertyPathTranslator(PropertySegment segment, FileEntry fileEntry, PilotODataContext context, ManagedMMD recordMMD)
            : base(fileEntry, context, recordMMD)
        {
            this.segment = segment;
        }

        public override EntityProperty RunInContext(SelectExpandClause selectExpand, FilterClause filter, int? subIndex)
        {
            // Lookup order matters when a name exists in several tables: elastic fields come
            // first, then fixed fields, relations and complex fields, and last the Index
            // pseudo-property.
            if (this.fileEntry.ElasticProperties.TryGetValue(this.segment.Identifier, out ElasticFieldDef elasticFieldDef))
            {
                // Elastic fields are read at subIndex, while the fixed fields below ignore it.
                return new EntityValueProperty()
                {
                    Property = FieldBuilder.MakeElasticField(elasticFieldDef, this.recordMMD, subIndex)
                };
            }
            else if (this.fileEntry.FixedProperties.TryGetValue(this.segment.Identifier, out FixedFieldDef fixedFieldDef))
            {
                return new EntityValueProperty()
                {
                    Property = FieldBuilder.MakeFixedField(fixedFieldDef, this.recordMMD)
                };
            }
            else if (this.fileEntry.RelationProperties.TryGetValue(this.segment.Identifier, out RelationDef relationProperty))
            {
                var entityItem = new EntityItem() { SelectExpand = selectExpand };
                entityItem.SetFilterClause(filter, this.context);
                return new EntityDeferredProperty
                {
                    Finish = (writer) => FieldBuilder.MakeRelationProp(writer, this.context, this.recordMMD, relationProperty, entityItem, subIndex),
                };
            }
            else if (this.fileEntry.ComplexFields.TryGetValue(this.segment.Identifier, out ComplexTypeDef complexTypeDef))
            {
                var entityItem = new EntityItem() { SelectExpand = selectExpand };
                entityItem.SetFilterClause(filter, this.context);
                //write complex
                return new EntityDeferredProperty
                {
                    Finish = (writer) => FieldBuilder.MakeComplexProp(writer, this.context, this.recordMMD, this.fileEntry, complexTypeDef, entityItem),
                };
            }
            else
            {
                //paginated property
                if (this.segment.Identifier == "Index")
                {
                    var property = new global::Microsoft.OData.ODataProperty
                    {
                        Name = "Index",
                        PrimitiveTypeKind = Microsoft.OData.Edm.EdmPrimitiveTypeKind.Int32,
                        Value = subIndex ?? 0
                    };
                    return new EntityValueProperty()
                    {
                        Property = property
                    };
                }
            }
            // Unmatched names produce null.
            return null;
        }
    }
}
