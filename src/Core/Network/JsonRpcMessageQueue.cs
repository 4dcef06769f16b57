/*
 * Sends remote calls through a MessageQueue and matches each reply to its AsyncCall by a request
 * id kept in a dictionary. Call and CallJsonRpc assign the id and register the call. Update,
 * driven by the game loop, takes at most one reply per run. A failed reply is resent until three
 * attempts have been made and then passed to HandleError, and a successful one goes to
 * HandleResult.
 */
using System;
using System.Collections.Generic;
using System.Net;
using GalsaNia.BW.Game.Core.Utils;
using GalsaNia.BW.Game.Core.WebServices;

namespace GalsaNia.BW.Game.Core.Network
{
    /// <summary>
    /// The MessageQueue retrieves JSON-RPC calls and hands their results to the registered calls.
    /// Must be updated regularely (e.g. from the main game loop)
    /// </summary>
    public class JsonRpcMessageQueue
    {
        private MessageQueue messageQueue;

        public JsonRpcMessageQueue()
        {
            messageQueue = new MessageQueue();
            messageQueue.Init();
        }

        /// <summary>
        /// The counter is static, so ids are unique across all instances; the pre-increment makes
        /// the first id 1.
        /// </summary>
        private static int _requstId = 0;
        private Dictionary<int, AsyncCall> calls = new Dictionary<int, AsyncCall>();

        /// <summary>
        /// Fetches the newest result message and executes the corresponding call
        /// </summary>
        public void Update()
        {
            // Only one reply is handled per Update, so a backlog drains one message per frame.
            if (messageQueue.HasNewMessages())
            {
                ProtoMessage message = messageQueue.Receive();
                // The Dictionary indexer throws if the reply's id has no registered call.
                var call = calls[message.requestId];
                // The entry is removed first and put back only on retry, so the resent message's
                // reply can still be matched.
                calls.Remove(message.requestId);
                Logger.Log(message.method, LogLevel.Trace);

                if (WebExceptionStatus.Success != message.status)
                {
                    // tries starts at 1, so a call is sent at most three times: failures at tries
                    // 1 and 2 resend, and a failure at 3 reports the error.
                    if (message.tries < 3)
                    {
                        Logger.Log("Retry remote call due to error " + message.error,
                            LogLevel.Warning);
                        message.tries++;
                        calls[message.requestId] = call;
                        messageQueue.Send(message);
                    }
                    else
                    {
                        // For login, only the method name is logged, never the post data; Call
                        // skips logging login post data in the same way.
                        if (message.method != "login")
                        {

                        Logger.Log(
                            "WebException during calling " + message.postData + System.Environment.NewLine +
                            message.error, LogLevel.Error);
                        }
                        else
                        {
                            Logger.Log(
                                "WebException during calling " + message.method + System.Environment.NewLine +
                                message.error, LogLevel.Error);
                        }
                        call.HandleError(message.error);
                    }
                    // Returning here keeps a failed message from reaching HandleResult.
                    return;
                }

                call.HandleResult(message.result);
            }
        }

        /// <summary>
        /// Executes a call with the string as posted data
        /// </summary>
        public void Call(AsyncCall call, string postdata)
        {
            int methodId = ++_requstId;
            if (call._method != "login")
                Logger.Log(postdata);

            queueMessage(call, postdata, methodId);
        }

        /// <summary>
        /// Executes a RPC call with the JsonRpc DataType for remote method calls
        /// </summary>
        public void CallJsonRpc(AsyncCall call, params object[] parameters)
        {
            int methodId = ++_requstId;

            // The same id goes into the JSON-RPC body and the dictionary key.
            string postdata = JsonRpcCall.Call(methodId, call._method, parameters);

            queueMessage(call, postdata, methodId);
        }

        private void queueMessage(AsyncCall call, string postdata, int requestId)
        {
            var message = new ProtoMessage();
            message.method = call._method;
            message.postData = postdata;
            message.url = call._url;
            message.requestId = requestId;
            message.status = WebExceptionStatus.Success;
            message.tries = 1;

            calls[requestId] = call;
            messageQueue.Send(message);
        }
    }
}
