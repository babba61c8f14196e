/*
 * Performs an asynchronous HTTP GET and raises GetInfoFinishEvent with the outcome as the sender:
 * the response body on success, or the text "Error " followed by the exception message on failure.
 * The event arguments are null, and the event fires on the thread that runs the response callback.
 */
using System;
using System.IO;
using System.Net;

namespace MelteRa
{
    public class GetServerInfo
    {
        internal event EventHandler GetInfoFinishEvent;

        internal void GetInfoFromUrl(string url)
        {
            UriBuilder uriBuilder = new UriBuilder(url);
            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(uriBuilder.Uri);
            request.BeginGetResponse(new AsyncCallback(HandleInfoResponse), request);
        }

        private void HandleInfoResponse(IAsyncResult asyncResult)
        {
            string jasonStr = string.Empty;
            HttpWebRequest request = (HttpWebRequest)asyncResult.AsyncState;

            try
            {
                HttpWebResponse response = (HttpWebResponse)request.EndGetResponse(asyncResult);

                using (Stream input = response.GetResponseStream())
                {
                    using (StreamReader streamReader = new StreamReader(input))
                    {
                        jasonStr = streamReader.ReadToEnd();
                    }
                }
            }

            catch (Exception ex)
            {
                jasonStr = "Error " + ex.Message;
            }

            if (GetInfoFinishEvent != null)
            {
                // Listeners must read the result by calling ToString on sender.
                GetInfoFinishEvent(jasonStr, null);
            }
        }
    }
}
