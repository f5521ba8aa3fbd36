// Windows Phone platform stand-in (the host): the Async CTP's TaskEx and Silverlight's HttpUtility,
// handing on to Task and WebUtility.
using System.Threading.Tasks;

namespace System.Threading.Tasks
{
    public static class TaskEx
    {
        public static Task<TResult> Run<TResult>(Func<TResult> function)
        {
            return Task.Run(function);
        }
    }
}

namespace System.Net
{
    public static class HttpUtility
    {
        public static string HtmlDecode(string html)
        {
            return WebUtility.HtmlDecode(html);
        }
    }
}
