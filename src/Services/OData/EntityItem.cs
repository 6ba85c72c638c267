/*
 * Holds one entity's $select/$expand clause together with its $filter, compiled into a boolean
 * processor that is run on each record.
 */
using Microsoft.OData.UriParser;
using Belrelor;

namespace WebServices.Services.OData
{
    class EntityItem : IEntityItem
    {
        public FilterClause Filter { get; private set; }

        public SelectExpandClause SelectExpand { get; set; }

        public void SetFilterClause(FilterClause filterClause, PilotODataContext context)
        {
            this.Filter = filterClause;
            if (this.Filter?.Expression != null)
            {
                var bqnv = new Filter.Visitors.BooleanQueryNodeVisitor(context);
                this.FilterProcessor = this.Filter.Expression.Accept(bqnv);
            }
        }

        /// <summary>
        /// Defaults to a constant true, so every record passes when there is no filter or the
        /// filter has no expression; a later call with a null filter keeps whatever processor was
        /// set before.
        /// </summary>
        public Filter.IPilotProcessor<bool> FilterProcessor { get; private set; } = new Filter.Constant<bool>(true);
    }
}
