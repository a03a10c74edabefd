using System;
using System.Net;

namespace xreglib.utils
{
    /// <summary>
    /// Tworzy żądania HTTP do urządzenia; certyfikat serwera musi być zaufany na tym komputerze.
    /// </summary>
    public class WebRequestCreator : IWebRequestCreate
    {
        public WebRequest Create(Uri uri)
        {
            return WebRequest.CreateHttp(uri);
        }
    }
}
