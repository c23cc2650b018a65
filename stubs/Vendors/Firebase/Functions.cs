// Stand-in for the Firebase Cloud Functions SDK (namespace Firebase.Functions).
// There is no server: callables are answered in process. The only server function the game calls
// is "validate" (a store receipt check), which answers "0" (not valid). Calls return already
// completed Tasks.
using System;
using System.Threading.Tasks;

namespace Firebase.Functions
{
    public sealed class FirebaseFunctions
    {
        public static FirebaseFunctions DefaultInstance { get; } = new FirebaseFunctions();

        private FirebaseFunctions()
        {
        }

        public HttpsCallableReference GetHttpsCallable(string _name)
        {
            return new HttpsCallableReference(_name);
        }

        internal static object Answer(string _name, object _data)
        {
            switch (_name)
            {
                case "validate":
                    return "0";
                default:
                    throw new FunctionsException("NOT_FOUND: no callable function named '" + _name + "'");
            }
        }
    }

    public sealed class HttpsCallableReference
    {
        private readonly string name;

        internal HttpsCallableReference(string _name)
        {
            name = _name;
        }

        public Task<HttpsCallableResult> CallAsync(object _data = null)
        {
            try
            {
                return Task.FromResult(new HttpsCallableResult(FirebaseFunctions.Answer(name, _data)));
            }
            catch (FunctionsException e)
            {
                return Task.FromException<HttpsCallableResult>(e);
            }
        }
    }

    public sealed class HttpsCallableResult
    {
        public object Data { get; }

        internal HttpsCallableResult(object _data)
        {
            Data = _data;
        }
    }

    public sealed class FunctionsException : Exception
    {
        public FunctionsException(string _message) : base(_message)
        {
        }
    }
}
