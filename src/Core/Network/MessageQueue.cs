/*
 * Sends HTTP POST requests on background worker threads and passes their replies back through a
 * second queue. Send puts a ProtoMessage on the outgoing queue and signals. Each of the three
 * workers started by Init takes one message, posts its data and records the result or an error
 * before moving it to the incoming queue. The caller polls HasNewMessages and Receive. Nothing is
 * sent until Init has run, and each queue is guarded by locking on the queue object itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using GalsaNia.BW.Game.Core.Utils;

namespace GalsaNia.BW.Game.Core.Network
{
    public class MessageQueue
    {
        /// <summary>
        /// Holds finished messages, successful or failed, in completion order; with three workers
        /// this can differ from send order.
        /// </summary>
        private Queue<ProtoMessage> incoming = new Queue<ProtoMessage>();
        private AutoResetEvent _OutgoingPendingSignal = new AutoResetEvent(false);
        private Queue<ProtoMessage> outgoing = new Queue<ProtoMessage>();
        /// <summary>
        /// Static, so every instance and every request share one cookie store. Cookies set by one
        /// reply go out with later requests.
        /// </summary>
        public static CookieContainer cookieContainer;

        private List<Thread> writeThreads;

        /// <summary>
        /// Can be overridden. Writes to both the game logger and the console, tagged with the
        /// calling thread's ID.
        /// </summary>
        public virtual void Log(string logMessage)
        {
            Logger.Log(logMessage, LogLevel.Error);
            Console.WriteLine("MessageQueue logs(" + Thread.CurrentThread.ManagedThreadId + "): " + logMessage);
        }

        public void Init()
        {
            if (cookieContainer == null)
            {
                cookieContainer = new CookieContainer();
            }

            // A process-wide limit equal to the worker count, so the three workers can each hold a
            // connection to the same host.
            ServicePointManager.DefaultConnectionLimit = 3;
            SpawnThreads(this, 3);
        }

        private static void SpawnThreads(MessageQueue context, int count)
        {
            context.writeThreads = new List<Thread>(); 
            for (int i = 0; i < count; i++ )
            {
                Thread thread = new Thread(WriteOperation);
                thread.IsBackground = true;
                thread.Start(context);
                context.writeThreads.Add(thread);
            }
        }

        /// <summary>
        /// Runs forever on each worker: it blocks until a message is available, posts it, and
        /// queues it as either a result or an error.
        /// </summary>
        private static void WriteOperation(object param)
        {
            MessageQueue context = (MessageQueue)param;
            while (true)
            {
                ProtoMessage msg = context.ProcessOutgoing();

                try
                {
                    string result = WebRequestinJson(msg.url, msg.method, msg.postData);
                    context.ProcessIncoming(msg, result);
                }
                catch (WebException error)
                {
                    // An error status still carries a response, which must be closed to free its
                    // connection.
                    if (error.Response != null)
                        error.Response.Close();
                    context.ProcessIncomingError(msg, error.Message, error.Status);
                }
                catch (IOException error)
                {
                    // Stream read and write failures are reported with a timeout status.
                    context.ProcessIncomingError(msg, error.Message, WebExceptionStatus.Timeout);
                }

            }
        }

        /// <summary>
        /// The request is always a POST with a 20 second timeout. A non-null method sends a JSON
        /// body with the method name in the X-JSON-RPC header; null sends the data form-encoded.
        /// </summary>
        private static string WebRequestinJson(string url, string method, string postData)
        {
            string result = string.Empty;
            var httpWebRequest = WebRequest.Create(url) as HttpWebRequest;
            if (httpWebRequest != null)
            {
                httpWebRequest.Method = "POST";
                // Sends the body at once instead of waiting for a 100 Continue reply.
                httpWebRequest.ServicePoint.Expect100Continue = false;
                httpWebRequest.Timeout = 20000;
                httpWebRequest.CookieContainer = cookieContainer;

                if (method != null)
                {
                    httpWebRequest.ContentType = "application/json; charset=utf-8";
                    httpWebRequest.Headers["X-JSON-RPC"] = method;
                }
                else
                {
                    httpWebRequest.ContentType = "application/x-www-form-urlencoded; charset=utf-8";
                }

                using (var writer = new StreamWriter(httpWebRequest.GetRequestStream()))
                {
                    writer.Write(postData);
                }
            }

            // Throws WebException on error HTTP statuses and network failures, which
            // WriteOperation catches.
            var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
            try
            {
                Stream responseStream = httpResponse.GetResponseStream();
                StreamReader streamReader = new StreamReader(responseStream);
                result = streamReader.ReadToEnd();
                httpResponse.Close();
                responseStream.Close();
            }
            finally
            {
                if (httpResponse != null) ((IDisposable)httpResponse).Dispose();
            }

            return result;

        }

        private ProtoMessage ProcessOutgoing()
        {
            ProtoMessage result = null;
            // Several workers wait on one auto-reset event; each wakes exactly one, which
            // re-signals while items remain, so the queue drains across threads. A worker woken by
            // a signal that another worker already used finds the queue empty and waits again.
            while (result == null)
            {
                _OutgoingPendingSignal.WaitOne();
                lock (outgoing)
                {
                    if (outgoing.Count == 0)
                        continue;
                    result = outgoing.Dequeue();
                    if (outgoing.Count > 0)
                        _OutgoingPendingSignal.Set();
                    else
                        _OutgoingPendingSignal.Reset();
                }
            }
            return result;
        }

        /// <summary>
        /// Fills the message under the incoming lock, so a reader never sees a half-filled message.
        /// </summary>
        private void ProcessIncoming(ProtoMessage msg, string result)
        {
            lock (incoming)
            {
                msg.result = result;
                msg.status = WebExceptionStatus.Success;
                incoming.Enqueue(msg);
            }
        }

        /// <summary>
        /// Keeps the exception text and status; result stays as it was.
        /// </summary>
        private void ProcessIncomingError(ProtoMessage msg, string error, WebExceptionStatus webExceptionStatus)
        {
            lock (incoming)
            {
                msg.error = error;
                msg.status = webExceptionStatus;
                incoming.Enqueue(msg);
            }
        }

        public bool HasNewMessages()
        {
            bool result;
            lock (incoming)
            {
                result = incoming.Count > 0;
            }
            return result;
        }

        /// <summary>
        /// Dequeue throws on an empty queue, so call HasNewMessages first. That check holds only
        /// while a single thread is receiving.
        /// </summary>
        public ProtoMessage Receive()
        {
            ProtoMessage result;
            lock (incoming)
            {
                result = incoming.Dequeue();
            }
            return result;
        }


        /// <summary>
        /// Setting the event inside the lock wakes one blocked worker.
        /// </summary>
        public void Send(ProtoMessage msg)
        {
            lock (outgoing)
            {
                outgoing.Enqueue(msg);
                _OutgoingPendingSignal.Set();
            }
        }

        /// <summary>
        /// Aborts every worker and drops the list. Queued messages remain, but nothing is sent
        /// until Init starts new workers.
        /// </summary>
        public void Reset()
        {
            if (writeThreads != null)
            {
                lock (writeThreads)
                {
                    foreach (Thread t in writeThreads)
                    {
                        if (t != null)
                        {
                            t.Abort();
                        }
                    }
                    writeThreads = null;
                }
            }
        }
    }
}
