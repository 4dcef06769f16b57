/*
 * Builds a JSON-RPC 2.0 request string: parameters are serialized as one JSON array and spliced in
 * beside the method name and id.
 */
using LitJson;

namespace GalsaNia.BW.Game.Core.WebServices
{
    class JsonRpcCall
    {
        internal static string Call(int id, string method, params object[] parameters)
        {
            string ret = JsonMapper.ToJson(parameters);

            return "{\"jsonrpc\": \"2.0\", \"method\": \"" + method + "\", \"params\": " + ret + ", \"id\": " + id.ToString() + "}";
        }
    }
}
