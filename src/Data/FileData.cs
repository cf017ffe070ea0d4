/*
 * Carries a file's bytes with its MIME type and name. ToString prints the byte count, not the
 * bytes, e.g. "...: Data=bytes(2048), MimeType='image/png', Name='a.png'", and leaves the count
 * empty when Data is null.
 */
using Android.Runtime;
using Java.Lang;

namespace Garrino.Mobile.Data
{
    public class FileData
    {


        public byte[] Data { get; set; }
        public string MimeType { get; set; }
        public string Name { get; set; }

        public override string ToString()
        {
            return string.Format(
                "{0}: Data=bytes({1}), MimeType='{2}', Name='{3}'",
                base.ToString(),
                Data?.Length,
                this.MimeType,
                this.Name);
        }





    }
}
