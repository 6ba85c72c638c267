/*
 * Declares query contracts: IEntityItem carries an OData select/expand clause, a filter clause and
 * a processor that yields a bool. The path interfaces expose a FileEntry, and ISpecificEntity adds
 * a DMA.
 */
using Microsoft.OData.UriParser;
using WebServices.Services.OData.Filter;

namespace WebServices.Services.OData
{
    #region Entity Type Set

    internal interface IEntityItem
    {
        SelectExpandClause SelectExpand { get; }
        FilterClause Filter { get; }
        IPilotProcessor<bool> FilterProcessor { get; }
    }

    #endregion

    #region Entity Type Path

    #region Interfaces

    internal interface IEntityTypePath
    {
        FileEntry FileEntry { get; }
    }

    internal interface ISpecificEntity
    {
        FileEntry FileEntry { get; }
        ulong DMA { get; }
    }

    #endregion

    #endregion
}
