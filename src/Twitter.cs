/*
 * Signs OAuth 1.0a POST requests with HMAC-SHA1 and sends them to the configured base URL. The
 * calls go in order: GetAuthorizeUrl keeps a request token, GetAccessToken signs with it, and
 * Tweet uses the saved access token.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace twitrak
{
    //Twitter API v1.1。URLとコンシューマーキーはApp.configから
    public class Twitter
    {
        string url = ConfigurationManager.AppSettings["twitterUrl"];
        //oauth_token=[1]&oauth_token_secret=[3]
        string[] requestToken;

        public string GetAuthorizeUrl()
        {
            requestToken = post("/oauth/request_token", "oauth_callback", "oob", null, null);
            return url + "/oauth/authorize?oauth_token=" + requestToken[1];
        }

        public string[] GetAccessToken(string pin) => post("/oauth/access_token", "oauth_verifier", pin, requestToken[1], requestToken[3]);

        public void Tweet(string status, string accessToken, string accessTokenSecret) => post("/1.1/statuses/update.json", "status", status, accessToken, accessTokenSecret);

        string[] post(string path, string name, string value, string token, string tokenSecret)
        {
            // Sorted by key, as the signature base string needs.
            var parameters = new SortedDictionary<string, string>(StringComparer.Ordinal)
            {
                { name, value },
                { "oauth_consumer_key", ConfigurationManager.AppSettings["consumerKey"] },
                { "oauth_nonce", Guid.NewGuid().ToString("N") },
                { "oauth_signature_method", "HMAC-SHA1" },
                { "oauth_timestamp", DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString() },
            };
            if (token != null)
            {
                parameters["oauth_token"] = token;
            }
            // Before any token exists, as for the request token, the secret part is empty, so the
            // key ends in "&".
            var key = enc(ConfigurationManager.AppSettings["consumerSecret"]) + "&" + enc(tokenSecret ?? "");
            var signatureBase = "POST&" + enc(url + path) + "&" + enc(join(parameters, "=", "&"));
            // The signature is added after hashing, so it is not part of its own base.
            parameters["oauth_signature"] = Convert.ToBase64String(new HMACSHA1(Encoding.ASCII.GetBytes(key)).ComputeHash(Encoding.ASCII.GetBytes(signatureBase)));
            using (var client = new WebClient())
            {
                //statusだけ本文に
                client.Headers["Authorization"] = "OAuth " + join(parameters.Where(p => p.Key.StartsWith("oauth_")), "=\"", "\", ") + "\"";
                client.Headers["Content-Type"] = "application/x-www-form-urlencoded";
                // A reply "oauth_token=a&oauth_token_secret=b&..." splits into
                // ["oauth_token","a","oauth_token_secret","b",...], putting the token at [1] and
                // the secret at [3].
                return client.UploadString(url + path, name == "status" ? "status=" + enc(value) : "").Split('&', '=');
            }
        }

        static string join(IEnumerable<KeyValuePair<string, string>> parameters, string equals, string separator) => string.Join(separator, parameters.Select(p => enc(p.Key) + equals + enc(p.Value)));

        static string enc(string text) => Uri.EscapeDataString(text);
    }
}
