/*
 * Same shape as JobImageModel: image bytes plus a URL, unchecked.
 */
namespace jalriRel.viewmodel
{
    public class JobImageModelAndroid
    {
        public byte[] Image {get;set;}
        public string Url {get;set;}
    }
}
