/*
 * Holds a service URL and a message queue, and offers two ways to send a request: as a query
 * string of escaped key-value pairs, or as JSON-RPC parameter objects.
 */
using System;
using System.Text;
using System.Collections.Generic;
using GalsaNia.BW.Game.Core.Network;

namespace GalsaNia.BW.Game.Core.WebServices;

public class BaseService
{
    protected string url;
    JsonRpcMessageQueue queue;

    public BaseService(JsonRpcMessageQueue queue, string url)
    {
        this.url = url;
        this.queue = queue;
    }

    /// <summary>
    /// Each pair is written as key=value followed by an ampersand, with only the value escaped; for
    /// example, {a: "x y"} becomes "a=x%20y&amp;". An empty dictionary gives an empty string.
    /// </summary>
    protected void Call(AsyncCall call, Dictionary<string, string> parameters)
    {
        StringBuilder args = new StringBuilder();

        foreach (var param in parameters)
        {
            args.Append(param.Key + "=" + Uri.EscapeDataString(param.Value) + "&");
        }

        queue.Call(call, args.ToString());
    }

    protected void CallJsonRpc(AsyncCall call, params object[] parameters)
    {
        queue.CallJsonRpc(call, parameters);
    }
}
