/*
 * Resolves the resource path of an OData request to stored data and writes the response. A request
 * starts at StartTranslator, and an entity-set segment maps to a FileEntryTranslator for that
 * set's file. A following key segment maps to a KeyedPathTranslator for one record found through
 * an index. The final translator's RunInContext then writes either a count or the records, each
 * record going through the EntityBuilder that the base constructor made for that file.
 */
using Microsoft.OData;
using Microsoft.OData.Edm;
using Microsoft.OData.UriParser;
using Belrelor;
using System;
using System.Dynamic;
using System.Linq;
using WebServices.Native;
using WebServices.Services.OData.Filter;
using WebServices.Services.OData.Filter.Visitors;

namespace WebServices.Services.OData
{
    /// <summary>
    /// Base for path translators; each instance carries the context, the file the path has reached
    /// so far, and an EntityBuilder bound to that file.
    /// </summary>
    abstract class RootPathTranslator : PathSegmentTranslator<RootPathTranslator>
    {
        protected readonly PilotODataContext context;
        protected readonly FileEntry currentFileEntry;
        protected readonly EntityBuilder entityBuilder;

        public abstract void RunInContext(ODataUri oDataUri, ODataMessageWriter writer);

        public RootPathTranslator(PilotODataContext context, FileEntry currentFileEntry)
        {
            this.context = context;
            this.currentFileEntry = currentFileEntry;
            this.entityBuilder = new EntityBuilder(context, currentFileEntry);
        }
    }

    class StartTranslator : RootPathTranslator
    {
        /// <summary>
        /// The start has no file yet, so the base builds its EntityBuilder with a default file
        /// entry.
        /// </summary>
        public StartTranslator(PilotODataContext context)
            : base(context, default)
        {
        }

        public override void RunInContext(ODataUri oDataUri, ODataMessageWriter writer)
        {
            // Running needs a path that has reached an entity set, so a path with no segments
            // fails here.
            throw new InvalidOperationException("Can not run with no context.");
        }

        public override RootPathTranslator Translate(EntitySetSegment segment)
        {
            // Entity sets are matched against the context's set-to-file map, and unmapped sets
            // fall back to the base handling.
            if (this.context.SetsToFileEntry.TryGetValue(segment.EntitySet, out FileEntry fileEntry))
            {
                return new FileEntryTranslator(this.context, segment, fileEntry);
            }
            return base.Translate(segment);
        }
    }

    class FileEntryTranslator : RootPathTranslator, IEntityTypePath
    {
        public FileEntry FileEntry
        {
            get
            {
                return this.currentFileEntry;
            }
        }

        private EntitySetSegment segment;

        public FileEntryTranslator(PilotODataContext context, EntitySetSegment segment, FileEntry fileEntry)
            : base(context, fileEntry)
        {
            this.segment = segment;
        }

        public override void RunInContext(ODataUri odataUri, ODataMessageWriter writer)
        {
            ManagedMMD recordMMD = default;

            // With $count the records are walked but not written, and only the number is sent.
            if (odataUri.QueryCount == true)
            {
                // Counting starts at minus Skip, so the first Skip live records bring it back to
                // zero and Top then limits what follows; a null Skip negates to null and becomes
                // 0. Example: Skip 2, Top 3 and 10 live records start at -2, visit five records
                // and stop at 3, while Skip 12 with 10 records ends at -2 and writes 0.
                long count = -(odataUri.Skip) ?? 0;
                ulong dma = FileEntry.MasterLinkDMA;
                // The master list is a chain of elements linked by ML_fwdDMA, starting at the
                // file's MasterLinkDMA and ending at a zero address.
                while (dma != 0 && (odataUri.Top == null || count < odataUri.Top))
                {
                    MasterListElement mle = MasterListElement.GetMLE(context.DBcur, dma);
                    // Elements with a zero record address hold no record and are passed over
                    // without counting.
                    if (mle.ML_rcdDMA != 0)
                    {
                        try
                        {
                            // The record is loaded only to confirm it exists; a zero native
                            // pointer is neither counted nor freed.
                            recordMMD = ManagedMMD.GetMMD(context.DBcur, dma);
                            if (recordMMD.Native != IntPtr.Zero)
                            {
                                count++;
                            }
                        }
                        finally
                        {
                            if (recordMMD.Native != IntPtr.Zero)
                            {
                                ManagedMMD.FreeMMD(recordMMD.Native);
                            }
                        }
                    }
                    dma = mle.ML_fwdDMA;
                }
                // Clamps to 0 when fewer records exist than Skip.
                writer.WriteValue(count < 0 ? 0 : count);
            }
            else
            {
                //write odata set
                var rootEntity = new EntityItem()
                {
                    SelectExpand = odataUri.SelectAndExpand,
                };
                // Compiles the request's $filter once for the whole set, and the same EntityItem
                // is reused for every record.
                rootEntity.SetFilterClause(odataUri.Filter, this.context);

                ODataWriter odataWriter = writer.CreateODataResourceSetWriter(this.FileEntry.EntitySet);
                var odataResourceSet = new ODataResourceSet();
                // Names the set after the path segment and the entity type after the file entry,
                // so the serializer can emit their metadata.
                odataResourceSet.SetSerializationInfo(new ODataResourceSerializationInfo
                {
                    NavigationSourceName = this.segment.Identifier,
                    NavigationSourceEntityTypeName = this.FileEntry.Name
                });

                odataWriter.Write(odataResourceSet, () =>
                {
                    // Same limit as the count branch: the loop ends once HandleEntity has returned
                    // true Skip + Top times, or at the end of the chain. The first Skip records
                    // that pass the filter are counted while count is below zero and not written.
                    long count = -(odataUri.Skip) ?? 0;
                    ulong dma = FileEntry.MasterLinkDMA;
                    while (dma != 0 && (odataUri.Top == null || count < odataUri.Top))
                    {
                        MasterListElement mle = MasterListElement.GetMLE(context.DBcur, dma);
                        if (mle.ML_rcdDMA != 0)
                        {
                            if (this.entityBuilder.HandleEntity(odataWriter, this.currentFileEntry, rootEntity, context.DBcur, dma, count >= 0))
                            {
                                count++;
                            }
                        }
                        dma = mle.ML_fwdDMA;
                    }
                });
            }
        }

        /// <summary>
        /// Only the first key of the segment is used. It must name one of the file's index
        /// definitions and its value must be a string. Any other case yields null, as do an index
        /// that fails to open and a key with no exact match, where IndexExact returns 0.
        /// </summary>
        public override RootPathTranslator Translate(KeySegment segment)
        {
            var singlePair = segment.Keys.First();
            if (this.FileEntry.IndexDefs.TryGetValue(singlePair.Key, out IndexDef foundIndexDef))
            {
                if (singlePair.Value is string keyValue)
                {
                    var indexHandle = Native.Index.OpenIndex(context.DBcur, (ushort)FileEntry.Id, foundIndexDef.IndexNum);
                    if (indexHandle != IntPtr.Zero)
                    {
                        var selectDMA = Native.Record.IndexExact(context.DBcur, indexHandle, keyValue);
                        if (selectDMA != 0)
                        {
                            return new KeyedPathTranslator(context, selectDMA, segment, this.FileEntry);
                        }
                    }
                }
            }
            return null;
        }
    }

    class KeyedPathTranslator : RootPathTranslator, ISpecificEntity
    {
        private readonly KeySegment segment;

        public FileEntry FileEntry
        {
            get
            {
                return this.currentFileEntry;
            }
        }

        /// <summary>
        /// Address found by the index lookup in FileEntryTranslator, later handed to HandleEntity.
        /// </summary>
        public ulong DMA { get; }

        public KeyedPathTranslator(PilotODataContext context, ulong dma, KeySegment segment, FileEntry fileEntry)
            : base(context, fileEntry)
        {
            this.DMA = dma;
            this.segment = segment;
        }

        public override RootPathTranslator Translate(NavigationPropertySegment segment)
        {
            if (segment.EdmType is IEdmEntityType edmType)
            {
                this.context.EntityToFileEntry.TryGetValue(edmType, out FileEntry relationFileEntry);
            }
            return base.Translate(segment);
        }

        public override void RunInContext(ODataUri odataUri, ODataMessageWriter writer)
        {

            //write the single entity
            var rootEntity = new EntityItem()
            {
                SelectExpand = odataUri.SelectAndExpand,
            };
            rootEntity.SetFilterClause(odataUri.Filter, this.context);
            // A single-resource writer is used here instead of a set writer, so the response is a
            // single entity rather than a collection.
            var odataWriter = writer.CreateODataResourceWriter(this.segment.NavigationSource);
            this.entityBuilder.HandleEntity(odataWriter, this.currentFileEntry, rootEntity, this.context.DBcur, this.DMA);
        }
    }
}
