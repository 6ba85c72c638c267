/*
 * Holds an entity's contact fields as flat strings. An entity counts as valid when Id is
 * non-empty, whatever the other fields hold.
 */
namespace WebServices.Models
{
    internal class SimpleEntity
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Phone { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }

        public bool IsValid()
        {
            return !string.IsNullOrEmpty(Id);
        }
    }
}
