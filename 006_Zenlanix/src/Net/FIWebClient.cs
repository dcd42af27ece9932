/*
 * Posts a byte array to a fixed URL over HTTP and blocks the calling thread until the asynchronous
 * request finishes or the timeout passes. PostDataToServer starts the request.
 * GetRequestStreamCallback writes the body and starts the response, and GetResponseCallback reads
 * the reply into _Result. Both callbacks report failures through _Exception and wake the caller
 * through allDone, so these fields are shared between the calling thread and the callback threads.
 */
using System;
using System.Net;
using System.IO;
using System.Threading;


namespace Zenlanix.Net
{
    /// <summary>
    /// web client
    /// </summary>
    public class FIWebClient
    {
        /// <summary>
        /// 超时秒数。
        /// </summary>
        public int Timeout = 20;

        /// <summary>
        /// web client
        /// </summary>
        /// <param name="url"></param>
        public FIWebClient(string url)
        {
            _URL = url;
        }


        private const string METHOD = "POST";
        private const string CONTENT_TYPE = "application/octet-stream";
        /// <summary>
        /// Filled by GetResponseCallback and returned by PostDataToServer when the wait ends with
        /// no exception recorded.
        /// </summary>
        private byte[] _Result = null;
        private Exception _Exception = null;
        private String _URL = String.Empty;
        /// <summary>
        /// Starts unsignalled; either callback sets it once it has a result or an error.
        /// </summary>
        private ManualResetEvent allDone = new ManualResetEvent(false);

        public byte[] PostDataToServer(byte[] dataposttoserver)
        {
            HttpWebRequest myHttpWebRequest = (HttpWebRequest)WebRequest.Create(_URL);
            myHttpWebRequest.Method = METHOD;
            myHttpWebRequest.ContentType = CONTENT_TYPE;

            RequestState requestState = new RequestState();
            requestState.Request = myHttpWebRequest;
            requestState.Data = dataposttoserver;

            myHttpWebRequest.BeginGetRequestStream(new AsyncCallback(GetRequestStreamCallback), requestState);

            // Seconds become milliseconds for WaitOne: the default 20 gives 20000, and any
            // negative value gives -1, which waits without limit.
            int timeout = Timeout < 0 ? -1 : Timeout * 1000;
            if (allDone.WaitOne(timeout))
            {
                if (_Exception != null)
                {
                    // Code 6 marks a failure reported by a callback, and the caught exception is
                    // kept as the inner exception.
                    throw new FINetworkException(6u, _Exception.Message, _Exception);
                }
                else
                {
                    return _Result;
                }
            }
            else
            {
                // When the wait times out the request is aborted, but the callbacks may still
                // run later and write the shared fields.
                myHttpWebRequest.Abort();
                // Code 5 marks a timeout, and there is no inner exception.
                throw new FINetworkException(5u, "Access network timed out.", null);
            }
        }


        private void GetRequestStreamCallback(IAsyncResult isr)
        {
            RequestState rs = (RequestState)isr.AsyncState;
            try
            {
                // The using block closes the request stream after the body is written, which has
                // to happen before BeginGetResponse below.
                using (Stream st = rs.Request.EndGetRequestStream(isr))
                {
                    st.Write(rs.Data, 0, rs.Data.Length);
                }
            }
            catch (Exception ex)
            {
                _Exception = ex;
                allDone.Set();
                // Returning here skips BeginGetResponse, so a failed body write never waits for a
                // response.
                return;
            }

            try
            {
                rs.Request.BeginGetResponse(new AsyncCallback(GetResponseCallback), rs);
            }
            catch (Exception ex)
            {
                // Abort() after a timeout makes BeginGetResponse throw here.
                _Exception = ex;
                allDone.Set();
            }
        }


        private void GetResponseCallback(IAsyncResult isr)
        {
            RequestState rs = (RequestState)isr.AsyncState;

            try
            {
                using (HttpWebResponse rep = (HttpWebResponse)rs.Request.EndGetResponse(isr))
                {
                    Stream stream = rep.GetResponseStream();
                    _Result = FIUtility.ReadBytesFromStream(stream);
                }
            }
            catch (Exception ex)
            {
                _Exception = ex;
            }

            //signal the waiting thread.
            allDone.Set();
        }
    }


    internal sealed class RequestState
    {
        public HttpWebRequest Request;
        public byte[] Data;
    }
}
