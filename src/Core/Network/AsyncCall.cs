/*
 * Models a web call whose raw response text is turned into typed callbacks. The base class stores
 * a method name and URL with empty handlers, so calls of any result type can be driven through it.
 * AsyncCall<T> parses a JSON-RPC envelope with LitJson and raises onError or onComplete, and
 * PlainAsyncCall<T> maps the whole body straight to T. AsyncCallStub<T> exposes the same events
 * with public fire methods and no parsing.
 */
using GalsaNia.BW.Game.Core.Utils;
using GalsaNia.BW.Game.Core.WebServices;
using LitJson;

namespace GalsaNia.BW.Game.Core.Network
{
    public class AsyncCall
    {
        public string _method;
        public string _url;

        public virtual void HandleResult(string resultText)
        {
        }

        public virtual void HandleError(string errorText)
        {
        }
    }

    public class AsyncCall<T>
        : AsyncCall
    {
        public event AsyncCallComplete onComplete;
        public delegate void AsyncCallComplete(T response);
        public event AsyncCallError onError;

        public delegate void AsyncCallError(JsonRpcError error);

        public AsyncCall(string method, string url)
        {
            _method = method;
            _url = url;
        }

        public override void HandleError(string errorText)
        {
            // Transport failures become a JsonRpcError carrying only the text as its message, so
            // listeners see one error type for both paths.
            FireError(new JsonRpcError() { message = errorText });
        }

        protected void FireError(JsonRpcError error)
        {
            // With no subscriber the error is dropped silently; FireResult behaves the same way.
            if (onError != null)
            {
                onError(error);
            }
        }

        protected void FireResult(T result)
        {
            if (onComplete != null)
            {
                onComplete(result);
            }
        }

        public override void HandleResult(string resultText)
        {
            Logger.Log("response:" + resultText, LogLevel.Log);
            JsonRpcResponse<T> response = JsonMapper.ToObject<JsonRpcResponse<T>>(resultText);
            // A non-null error takes precedence even if a result is also present.
            if (response.error != null)
            {
                FireError(response.error);
            }
            else
            {
                FireResult(response.result);
            }
        }
    }

    public class PlainAsyncCall<T>
        : AsyncCall<T>
    {
        public PlainAsyncCall(string url)
            : base(null, url)
        {
        }

        public override void HandleResult(string resultText)
        {
            Logger.Log(resultText, LogLevel.Log);
            Logger.Log("response:" + resultText, LogLevel.Log);
            JsonReader reader = new JsonReader(resultText);
            reader.SkipNonMembers = true;
            T response = JsonMapper.ToObject<T>(reader);
            FireResult(response);
        }
    }

    public class AsyncCallStub<T> {
        string _method;
        string _url;

        public event AsyncCall<T>.AsyncCallComplete onComplete;
        public event AsyncCall<T>.AsyncCallError onError;

        public AsyncCallStub(string method, string url){
            _method = method;
            _url = url;
        }

        public void FireError(JsonRpcError error){
            if(onError != null){
                onError(error);
            }
        }

        public void FireResult(T result){
            if(onComplete != null){
                onComplete(result);
            }
        }
    }
}
