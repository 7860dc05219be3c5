/*
 * Deserializes a request body, read as UTF-8 JSON, into whatever type T the caller names.
 */
using System.Web;
using System.Web.Script.Serialization;



namespace EasyPayMobile.Services
{
    public static class AllStuff
    {
        static AllStuff()
        {
        }

        public static T GetParams<T>(HttpRequest request)
        {
            JavaScriptSerializer serializer = new JavaScriptSerializer();

            var stream = request.InputStream;
            // Rewinds the stream because earlier code may already have read the body, which would
            // otherwise leave the copy below starting mid-stream.
            stream.Position = 0;
            byte[] input = new byte[stream.Length];
            stream.Read(input, 0, (int)stream.Length);

            string jsonData = System.Text.Encoding.UTF8.GetString(input);

            return serializer.Deserialize<T>(jsonData);
        }
    }
}
