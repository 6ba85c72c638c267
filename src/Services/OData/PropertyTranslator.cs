/*
 * Turns one $select or $expand item into an EntityProperty for a loaded record. The item's path
 * segments are fed in order, starting from a StartSelectPathTranslator, and each segment returns
 * the translator for the next one. The last translator then builds the property from the item's
 * nested select/expand and filter. The file entry, context, record and sub-index given to the
 * constructor are shared by every item translated with this instance.
 */
using Microsoft.OData.UriParser;
using Belrelor;
using WebServices.Services.OData.Filter;
using WebServices.Services.OData.Filter.Visitors;

namespace WebServices.Services.OData
{
    class PropertyTranslator : SelectItemTranslator<EntityProperty>
    {
        private readonly FileEntry fileEntry;
        private readonly PilotODataContext context;
        private readonly ManagedMMD recordMMD;
        private readonly int? subIndex;

        public PropertyTranslator(FileEntry fileEntry, PilotODataContext context, ManagedMMD recordMMD, int? subIndex)
        {
            this.fileEntry = fileEntry;
            this.context = context;
            this.recordMMD = recordMMD;
            this.subIndex = subIndex;
        }

        public override EntityProperty Translate(ExpandedNavigationSelectItem item)
        {
            SelectPathTranslator translator = new StartSelectPathTranslator(fileEntry, context, recordMMD);
            foreach (var segment in item.PathToNavigationProperty)
            {
                translator = segment.TranslateWith(translator);
            }
            // A null translator means the path did not resolve to a known property, so no property
            // is produced for this item.
            if (translator == null)
            {
                return null;
            }
            return translator.RunInContext(item.SelectAndExpand, item.FilterOption, this.subIndex);
        }
        public override EntityProperty Translate(PathSelectItem item)
        {
            SelectPathTranslator translator = new StartSelectPathTranslator(fileEntry, context, recordMMD);
            foreach (var segment in item.SelectedPath)
            {
                translator = segment.TranslateWith(translator);
            }
            if (translator == null)
            {
                return null;
            }
            return translator.RunInContext(item.SelectAndExpand, item.FilterOption, this.subIndex);
        }
    }
}
