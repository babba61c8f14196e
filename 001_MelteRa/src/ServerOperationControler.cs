/*
 * Sends tracking hits as fire-and-forget GET requests whose responses are read and discarded, with
 * any error swallowed. SendErrorInfo builds a message-plus-stack-trace text capped at 2000
 * characters.
 */
using System;
using System.Runtime.Serialization.Json;
using System.IO;
using System.Net;

namespace MelteRa
{
    class ServerOperationControler
    {
        internal static void SendErrorInfo(Exception e)
        {
            try
            {
                string log = e.Message + e.StackTrace;

                // For example, a 2500-character log keeps its first 2000 characters.
                if (log.Length > 2000)
                {
                    log = log.Substring(0, 2000);
                }
            }
            catch
            { }
        }  

        internal static void SendTrackInfoToServer(string url)
        {
            // A null or empty URL sends nothing.
            if (!string.IsNullOrEmpty(url))
            {
                // The url must already carry a query string, since the parameter is appended with
                // "&"; the random number makes repeated hits on one URL differ.
                url += "&wprandom="+CommonUtil.RandomNum.Next(100, 10000);
                UriBuilder uriBuilder = new UriBuilder(url);
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(uriBuilder.Uri);
                request.BeginGetResponse(new AsyncCallback(HandleTrackInfoResponse), request);
            }
        }

        private static void HandleTrackInfoResponse(IAsyncResult asyncResult)
        {
            HttpWebRequest request = (HttpWebRequest)asyncResult.AsyncState;

            try
            {
                HttpWebResponse response = (HttpWebResponse)request.EndGetResponse(asyncResult);

                using (Stream input = response.GetResponseStream())
                {
                    using (StreamReader streamReader = new StreamReader(input))
                    {
                        streamReader.ReadToEnd();
                    }
                }
            }

            catch (Exception)
            {
            }
        }        
    }
}
