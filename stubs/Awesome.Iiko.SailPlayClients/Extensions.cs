// Stand-in for the maker's Awesome.Iiko.SailPlayClients library: the extensions the plug-in calls.
using System;
using System.Collections.Generic;
using System.Linq;
using RestSharp;
using Serilog;

namespace Awesome.Iiko.SailPlayClients
{
    public static class StringExtensions
    {
        /// <summary>The SKUs in an attribute value such as "sku1,sku2".</summary>
        public static IEnumerable<string> GetSkus(this string value)
            => (value ?? string.Empty).Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(item => item.Trim());
    }
}

namespace Awesome.Iiko.SailPlayClients.Extensions
{
    public static class RestClientExtensions
    {
        /// <summary>Executes the request synchronously, logging it and its outcome.</summary>
        public static RestResponse Execute(this RestClient client, RestRequest request, ILogger logger)
        {
            logger?.Debug("HTTP {Method} {Uri}", request.Method, client.BuildUri(request));
            var response = client.Execute(request);
            if (response.IsSuccessful)
                logger?.Debug("HTTP {StatusCode} from {Uri}", (int)response.StatusCode, response.ResponseUri);
            else
                logger?.Warning("HTTP request {Uri} failed: {StatusCode} {ErrorMessage}", client.BuildUri(request), (int)response.StatusCode, response.ErrorMessage);
            return response;
        }
    }
}
