/*
 * Envelope for a JSON-RPC reply typed by its result, with an error object carrying a code, a
 * message and optional extra data.
 */
using System.Collections.Generic;

namespace GalsaNia.BW.Game.Core.WebServices
{
public class JsonRpcResponse<T>
{
	public JsonRpcError error;
	public T result;
	public string id;
	public string jsonrpc;
}

public class JsonRpcError
{
	public int code;
	public string message;
	public Dictionary<string, object> data;
}
}
