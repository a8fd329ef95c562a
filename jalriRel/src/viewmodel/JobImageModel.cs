/*
 * Pairs raw image bytes with a URL string; neither value is checked.
 */
namespace jalriRel.viewmodel
{
    public class JobImageModel
    {
        public byte[] Image { get; set; }
        public string Url { get; set; }
    }
}
