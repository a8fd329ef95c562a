/*
 * Plain record for a file entry: id, URL, file name, date and description, all as strings.
 */
namespace jalriRel.datamodel
{
    public class GaltaZoFile
    {
        public string Id { get; set; }

        public string Url { get; set; }

        public string Filename { get; set; }

        public string Date { get; set; }

        public string Description { get; set; }
    }
}
