/*
 * Sends HttpWebRequest GET and POST calls and returns the response body as a string. The two
 * methods differ on failure. HttpGet lets exceptions reach the caller. HttpPost catches everything
 * and returns either the error body sent by the server or the exception text, so its callers must
 * tell errors apart by content.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace UploadFile
{
    public class WebApiHelper
    {
        public static string HttpGet(string Url)
        {
            try
            {
                string result = string.Empty;
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url);
                request.Method = "GET";
                request.ContentType = "text/html;charset=UTF-8";
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (Stream myResponseStream = response.GetResponseStream())
                using (StreamReader myStreamReader = new StreamReader(myResponseStream))
                {
                    result = myStreamReader.ReadToEnd();
                    myStreamReader.Close();
                    myResponseStream.Close();
                }

                return result;
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        public static string HttpPost(string Url, string postDataStr,string contentType)
        {
            string result = string.Empty;
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url);
                request.Method = "POST";
                request.ContentType = contentType;
                // Timeout is in milliseconds, so the call is abandoned after three seconds.
                request.Timeout = 3000;
                // The length is the UTF-8 byte count, which matches the encoding StreamWriter uses
                // by default, so the declared length agrees with the bytes written for non-ASCII
                // text.
                request.ContentLength = Encoding.UTF8.GetByteCount(postDataStr);
                Stream myRequestStream = request.GetRequestStream();
                StreamWriter myStreamWriter = new StreamWriter(myRequestStream);
                myStreamWriter.Write(postDataStr);
                // Closing the writer flushes and closes the request stream, which must happen
                // before GetResponse completes the request.
                myStreamWriter.Close();

                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                Stream myResponseStream = response.GetResponseStream();
                StreamReader myStreamReader = new StreamReader(myResponseStream);
                result = myStreamReader.ReadToEnd();
                myStreamReader.Close();
                myResponseStream.Close();
                }
            }
            catch(Exception ex)
            {
                // The type check is exact. Only a WebException carrying a server response, for
                // example a 404 or 500 with a body, has that body returned as though it were a
                // normal result.
                if (ex.GetType() == typeof(WebException) && (ex as WebException).Response != null)
                {
                    WebResponse response = (ex as WebException).Response;
                    Stream myResponseStream = response.GetResponseStream();
                    StreamReader myStreamReader = new StreamReader(myResponseStream);
                    result = myStreamReader.ReadToEnd();
                    myStreamReader.Close();
                    myResponseStream.Close();
                }
                else
                {
                    // Other failures, including timeouts that carry no response, return the
                    // exception text in place of a body.
                    result = ex.ToString();
                }
            }
            return result;

        }
    }
}
