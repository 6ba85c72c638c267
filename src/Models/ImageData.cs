/*
 * Carries a named image with a description, with its bytes held as a string.
 */
namespace WebServices.Models
{
    internal class ImageData
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string ImageBytes { get; set; }
    }
}
