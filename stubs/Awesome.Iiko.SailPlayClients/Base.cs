// Stand-in for the maker's Awesome.Iiko.SailPlayClients library: the answers' common part and the HTTP plumbing of the clients.
using System;
using System.Collections.Generic;
using Awesome.Iiko.SailPlayClients.Enums;
using Awesome.Iiko.SailPlayClients.Models;
using Awesome.Iiko.SailPlayClients.Params;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using RestSharp;

namespace Awesome.Iiko.SailPlayClients.Base
{
    public class BaseResponceContent
    {
        public ResponceStatus Status { get; set; }

        public string Message { get; set; }
    }

    /// <summary>
    /// The wire format shared with the stand-in server: JSON, snake_case names, enums as snake_case strings,
    /// a guest as {"phone": "7..."} or {"card_number": "..."}. Newtonsoft is used directly (not RestSharp's serializer).
    /// </summary>
    public static class WireFormat
    {
        private static readonly SnakeCaseNamingStrategy Naming = new SnakeCaseNamingStrategy();

        public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new DefaultContractResolver { NamingStrategy = Naming },
            Converters = { new StringEnumConverter(Naming) },
            NullValueHandling = NullValueHandling.Ignore
        };

        public static readonly JsonSerializer Serializer = JsonSerializer.Create(Settings);

        public static string Key(Enum value) => Naming.GetPropertyName(value.ToString(), false);

        public static JObject Keyed<TKey>(IEnumerable<KeyValuePair<TKey, object>> values) where TKey : Enum
        {
            var result = new JObject();
            foreach (var pair in values)
                result[Key(pair.Key)] = pair.Value == null ? JValue.CreateNull() : JToken.FromObject(pair.Value, Serializer);
            return result;
        }

        public static JObject UserId(KeyValuePair<UserIdParam, object>? user)
            => user == null ? null : Keyed(new[] { user.Value });

        public static RestResponse<T> Execute<T>(RestClient client, RestRequest request)
        {
            var response = client.Execute(request);
            var typed = RestResponse<T>.FromResponse(response);
            if (response.IsSuccessful && !string.IsNullOrWhiteSpace(response.Content))
                typed.Data = JsonConvert.DeserializeObject<T>(response.Content, Settings);
            return typed;
        }
    }

    /// <summary>Posts a JSON body to {Server}/{resource}, the store's credentials in the query string.</summary>
    public abstract class BaseClient
    {
        private readonly RestClient _client;

        protected BaseClient(SailPlayConfig config)
        {
            Config = config ?? throw new ArgumentNullException(nameof(config));
            _client = new RestClient(config.Server);
        }

        protected SailPlayConfig Config { get; }

        protected RestResponse<T> Post<T>(string resource, JObject body) where T : BaseResponceContent
        {
            var request = new RestRequest(resource, Method.Post)
                .AddQueryParameter("store_department_id", Config.StoreDepartmentId)
                .AddQueryParameter("store_department_key", Config.StoreDepartmentKey)
                .AddQueryParameter("pin_code", Config.PinCode)
                .AddStringBody(body.ToString(Formatting.None), ContentType.Json);
            return WireFormat.Execute<T>(_client, request);
        }
    }
}
