/*
 * Sends a JSON string as the body of an HTTP PUT to a URL and hands the response back to the
 * caller, which judges success from its status code.
 */
using System.Net;
using System.IO;

namespace ComScript.Utils
{
    class JsonRequest
    {
        public static HttpWebResponse put(string url, string json)
        {
            HttpWebResponse response;

			HttpWebRequest request = (HttpWebRequest) WebRequest.Create(url);
			request.ContentType = "application/json";
			request.Method = "PUT";
			request.KeepAlive = false;

			using (var streamWriter = new StreamWriter (request.GetRequestStream()))
			{
				streamWriter.Write (json);
			}

			response = (HttpWebResponse)request.GetResponse();
			request.Abort();
			return response;
        }
    }
}
