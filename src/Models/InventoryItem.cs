/*
 * Models a catalog item with its species, variety and price per unit of measure, and a search
 * request made of keywords plus a flag for matching by ID.
 */
using System.Collections.Generic;
namespace WebServices.Models
{
    internal class InventoryItem
    {
        public string ItemId { get; set; }
        public string Specie { get; set; }
        public string Variety { get; set; }
        public double UnitPrice { get; set; }
        public string PriceUOM { get; set; }
    }

    internal class Search
    {
        public List<string> Keywords { get; set; }
        public bool ById { get; set; }
    }
}
