/*
 * Routes a Flurl client's requests through a handler that never follows redirects and unpacks gzip
 * or deflate bodies. DisableRedirects builds that handler, wraps it in the factory and puts the
 * factory in the client's settings, then returns the same client.
 */
using System.Net;
using System.Net.Http;
using Flurl.Http;
using Flurl.Http.Configuration;

namespace RefresherCore
{
    public class HttpClientFactoryWithWebRequestHandler : DefaultHttpClientFactory
    {
        private readonly HttpMessageHandler _httpMessageHandler;

        public HttpClientFactoryWithWebRequestHandler(HttpMessageHandler httpMessageHandler)
        {
            _httpMessageHandler = httpMessageHandler;
        }

        public override HttpMessageHandler CreateMessageHandler()
        {
            // Hands back the one stored handler on every call instead of building a new one.
            return _httpMessageHandler;
        }
    }
    
    public static class FlurlClientExtensions
    {
        public static IFlurlClient DisableRedirects(this IFlurlClient fc) {
            var messageHandler = new HttpClientHandler { AllowAutoRedirect = false, AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate };

            fc.Settings.HttpClientFactory = new HttpClientFactoryWithWebRequestHandler(messageHandler);

            return fc;
        }
    }
}
