/*
 * Writes database records as OData resources for one FileEntry. A record is loaded by cursor and
 * address, passed through the ownership filter and the query filter, and then written as a
 * resource whose properties come from MakeProps. Properties that need their own nested writes come
 * back as callbacks that run inside the resource's write, so they appear as its children. Complex
 * types are written either as one nested resource or as a set of resources, one per subfield
 * position.
 */
using Microsoft.OData;
using Microsoft.OData.Edm;
using Microsoft.OData.UriParser;
using Belrelor;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WebServices.Services.OData {
    class EntityBuilder {
        protected readonly PilotODataContext context;
        protected readonly FileEntry currentFileEntry;

        public EntityBuilder(PilotODataContext context, FileEntry currentFileEntry) {
            this.context = context;
            this.currentFileEntry = currentFileEntry;
        }

        /// <summary>
        /// Gives the number of entries in a collection complex type as the largest subfield or
        /// relation count among the fields in play. With a partial $select, the selected items are
        /// measured through FieldSizeCounter; otherwise the elastic fields belonging to this
        /// complex type are measured. For example, member fields with 2 and 5 subfields give 5
        /// entries, and no matching fields give 0, so nothing is written.
        /// </summary>
        public int SubItemCount(IEntityItem entityItem, FileEntry fileEntry, ComplexTypeDef complexTypeDef, ManagedMMD recordMMD) {

            int maxCount = 0;

            if (entityItem.SelectExpand?.AllSelected == false) {
                var visitor = new FieldSizeCounter(recordMMD, fileEntry);

                foreach (var prop in entityItem.SelectExpand.SelectedItems) {
                    int count = prop.TranslateWith(visitor);
                    if (count > maxCount) {
                        maxCount = count;
                    }
                }

            }
            else {
                //Just count the elastics in this complex type instead of walking
                foreach (var prop in fileEntry.ElasticProperties.Values.Where(d => d.ComplexField == complexTypeDef.FieldName)) {
                    int count = recordMMD.SubfieldCount(prop.Index);
                    if (count > maxCount) {
                        maxCount = count;
                    }
                }
            }

            return maxCount;

        }

        /// <summary>
        /// Builds the property values for one record, or for one subfield position when subIndex is
        /// set. Without a partial $select, the fields that have a property on the type being
        /// written are included: the fixed fields and then the elastic fields of the table, or the
        /// elastic fields of the complex type when one is given, and each $expand item becomes a
        /// nested write. With one, PropertyTranslator turns each
        /// selected item into either a plain value or a deferred nested write, which must run later
        /// inside the owning resource's write.
        /// </summary>
        public (List<ODataProperty> Props, List<Action<ODataWriter>> WriteNested) MakeProps(IEntityItem entityItem, ManagedMMD recordMMD, int? subIndex = null, ComplexTypeDef complexTypeDef = null) {

            List<ODataProperty> props = new List<ODataProperty>();
            List<Action<ODataWriter>> writeNested = new List<Action<ODataWriter>>();

            // The comparison with false is true only when a SelectExpand exists, so a null one
            // takes the full-selection branch.
            if (entityItem.SelectExpand?.AllSelected == false) {
                var visitor = new PropertyTranslator(currentFileEntry, context, recordMMD, subIndex);

                foreach (var prop in entityItem.SelectExpand.SelectedItems) {
                    var property = prop.TranslateWith(visitor);
                    if (property is EntityValueProperty dirProp) {
                        props.Add(dirProp.Property);
                    }
                    else if (property is EntityDeferredProperty defProp) {
                        writeNested.Add(defProp.Finish);
                    }
                }
            }
            else {

                var fixedFields = currentFileEntry.FixedProperties.Values.Where(f => complexTypeDef == null && f.EdmStructuralProperty != null);
                var elasticFields = currentFileEntry.ElasticProperties.Values.Where(f => f.EdmStructuralProperty != null && f.ComplexField == complexTypeDef?.FieldName);

                foreach (var prop in fixedFields) {
                    var odataProp = FieldBuilder.MakeFixedField(prop, recordMMD);
                    props.Add(odataProp);
                }

                foreach (var prop in elasticFields) {
                    var odataProp = FieldBuilder.MakeElasticField(prop, recordMMD, subIndex);
                    props.Add(odataProp);
                }

                // An $expand beside the full selection still writes its navigations.
                var visitor = new PropertyTranslator(currentFileEntry, context, recordMMD, subIndex);
                foreach (var prop in entityItem.SelectExpand?.SelectedItems.OfType<ExpandedNavigationSelectItem>() ?? Enumerable.Empty<ExpandedNavigationSelectItem>()) {
                    if (prop.TranslateWith(visitor) is EntityDeferredProperty defProp) {
                        writeNested.Add(defProp.Finish);
                    }
                }

            }

            return (props, writeNested);
        }

        public void HandleComplexType(ODataWriter odataWriter, IEntityItem entityItem, ComplexTypeDef complexTypeDef, ManagedMMD recordMMD) {

            var nestedInfo = new ODataNestedResourceInfo {
                Name = complexTypeDef.FieldName,
                IsCollection = complexTypeDef.IsCollection,
            };

            if (complexTypeDef.IsCollection) {

                // Each Write call here starts the item, runs the callback and then ends it, so the
                // nesting of the callbacks sets the nesting of nested info, set and resources in
                // the output.
                odataWriter.Write(nestedInfo, () => {

                    ODataResourceSet set = new ODataResourceSet();

                    odataWriter.Write(set, () => {

                        int complexSubs = SubItemCount(entityItem, currentFileEntry, complexTypeDef, recordMMD);

                        // Subfield positions start at 1 and run up to the count inclusive. Each
                        // position becomes one resource built with that position as subIndex.
                        for (int subItem = 1; subItem <= complexSubs; subItem++) {

                            ODataResource complexTypeResource = new ODataResource {
                                TypeName = complexTypeDef.EdmType.FullName,
                            };

                            var (Props, WriteNested) = this.MakeProps(entityItem, recordMMD, subItem, complexTypeDef);

                            complexTypeResource.Properties = Props;

                            odataWriter.Write(complexTypeResource, () => {
                                foreach (var write in WriteNested) {
                                    write(odataWriter);
                                }
                            });
                        }

                    });

                });

            }
            else {

                odataWriter.Write(nestedInfo, () => {

                    ODataResource complexTypeResource = new ODataResource {
                        TypeName = complexTypeDef.TypeName,
                    };

                    var (Props, WriteNested) = this.MakeProps(entityItem, recordMMD, null, complexTypeDef);

                    complexTypeResource.Properties = Props;

                    odataWriter.Write(complexTypeResource, () => {
                        foreach (var write in WriteNested) {
                            write(odataWriter);
                        }
                    });

                });
            }

        }

        public bool FilterEntity(IEntityItem entityItem, ManagedMMD recordMMD) {
            // A missing override or ownership filter lets the record through, and only an explicit
            // false rejects it before the query filter runs.
            if (currentFileEntry.OverrideInfo?.OwnershipFilter?.Invoke(currentFileEntry, recordMMD, context) == false) {
                return false;
            }

            return entityItem.FilterProcessor.Process(currentFileEntry, recordMMD);
        }

        public void HandleEntity(ODataWriter odataWriter, FileEntry fileEntry, IEntityItem entityItem, ManagedMMD recordMMD) {

            ODataResource resource = new ODataResource {
                TypeName = fileEntry.EdmEntityType.FullName
            };

            var (Props, WriteNested) = this.MakeProps(entityItem, recordMMD);

            resource.Properties = Props;

            odataWriter.Write(resource, () => {

                foreach (var write in WriteNested) {
                    write(odataWriter);
                }

            });
        }

        /// <summary>
        /// Returns true only when the record was loaded and passed both filters; it is written only
        /// when write is true. The finally block frees the record's memory whether the record is
        /// written, filtered out or an exception is thrown while writing.
        /// </summary>
        public bool HandleEntity(ODataWriter odataWriter, FileEntry fileEntry, IEntityItem entityItem, ushort dbcur, ulong dma, bool write = true) {

            ManagedMMD recordMMD = default;

            try {

                recordMMD = ManagedMMD.GetMMD(dbcur, dma);

                if (recordMMD.Native != IntPtr.Zero && this.FilterEntity(entityItem, recordMMD)) {

                    if (write) {
                        this.HandleEntity(odataWriter, fileEntry, entityItem, recordMMD);
                    }

                    return true;

                }

            }
            finally {

                if (recordMMD.Native != IntPtr.Zero) {
                    ManagedMMD.FreeMMD(recordMMD.Native);
                }
            }

            return false;
        }



        /// <summary>
        /// Measures one selected item: the subfield count for an elastic field, the relation count
        /// for a relation and 0 for anything else, so fixed fields add nothing to the maximum.
        /// </summary>
        class FieldSizeCounter : SelectItemTranslator<int> {
            private readonly ManagedMMD recordMMD;
            private readonly FileEntry fileEntry;

            public FieldSizeCounter(ManagedMMD recordMMD, FileEntry fileEntry) {
                this.recordMMD = recordMMD;
                this.fileEntry = fileEntry;
            }

            public override int Translate(PathSelectItem item) {
                if (fileEntry.ElasticProperties.TryGetValue(item.SelectedPath.FirstSegment.Identifier, out var eprop)) {
                    return recordMMD.SubfieldCount(eprop.Index);
                }
                else if (fileEntry.RelationProperties.TryGetValue(item.SelectedPath.FirstSegment.Identifier, out var rprop)) {
                    return recordMMD.RelationCount(rprop.Index);
                }
                return 0;
            }

            public override int Translate(ExpandedNavigationSelectItem item) {
                if (fileEntry.RelationProperties.TryGetValue(item.PathToNavigationProperty.FirstSegment.Identifier, out var eprop)) {
                    return recordMMD.RelationCount(eprop.Index);
                }
                return 0;
            }


        }
    }
}
