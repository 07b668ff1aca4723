// Stand-in for the Facebook SDK: sign-in and the Graph API calls the game makes, answered from the
// accounts in facebook.json. The login dialog signs in the account that FB_USER names; unset or
// unknown, the user cancels it. App requests and posts are logged, not sent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;

namespace Facebook
{
    public enum HttpMethod
    {
        GET
    }

    public delegate void InitDelegate();

    public delegate void FacebookDelegate(FBResult result);

    public class FBResult
    {
        public FBResult(string text, string error = null)
        {
            Text = text;
            Error = error;
        }

        public string Text { get; }

        public string Error { get; }
    }

    public static class FB
    {
        private static readonly JsonArray _accounts =
            JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "facebook.json")))["accounts"].AsArray();

        private static JsonNode _user;

        public static bool IsLoggedIn => _user != null;

        public static string UserId => (string)_user?["id"] ?? "";

        public static string AccessToken { get; private set; } = "";

        /// <summary>
        /// A new session starts signed out.
        /// </summary>
        public static void Init(InitDelegate onInitComplete)
        {
            _user = null;
            AccessToken = "";
            onInitComplete();
        }

        public static void PublishInstall() => Debug.Log("FB: install published");

        public static void Login(string scope, FacebookDelegate callback)
        {
            _user = Account(Environment.GetEnvironmentVariable("FB_USER"));
            AccessToken = _user == null ? "" : Guid.NewGuid().ToString("N");
            Debug.Log(_user == null ? "FB: login dialog cancelled" : "FB: logged in as " + (string)_user["name"] + " (" + scope + ")");
            callback(new FBResult(_user == null ? null : "{\"access_token\":\"" + AccessToken + "\"}"));
        }

        /// <summary>
        /// Answers GET /me and /me/friends for the signed-in account, as Graph JSON.
        /// </summary>
        public static void API(string query, HttpMethod method, FacebookDelegate callback, Dictionary<string, string> formData = null)
        {
            // The method and formData are ignored, and everything after '?' is dropped, so a
            // fields parameter has no effect here. The SDK sends the request to the Graph API with
            // all of them.
            var path = query.Split('?')[0];
            if (_user == null)
            {
                callback(new FBResult(null, "Not logged in: " + query));
            }
            else if (path == "/me")
            {
                callback(new FBResult(Person(_user, false).ToJsonString()));
            }
            else if (path == "/me/friends")
            {
                var friends = _user["friends"].AsArray().Select(id => Account((string)id)).Where(a => a != null);
                var data = new JsonArray(friends.Select(f => (JsonNode)Person(f, true)).ToArray());
                callback(new FBResult(new JsonObject { ["data"] = data }.ToJsonString()));
            }
            else
            {
                callback(new FBResult(null, "Unknown path: " + path));
            }
        }

        public static void AppRequest(string message, string[] to, string filters, string[] excludeIds, int? maxRecipients, string data, string title, FacebookDelegate callback)
        {
            // The filters, excludeIds, maxRecipients and data arguments are ignored here, while
            // the SDK passes them to the request dialog.
            var recipients = to == null ? "the friends the user picks" : string.Join(", ", to);
            Debug.Log("FB: app request \"" + title + "\" from " + (string)_user?["name"] + ": \"" + message + "\" to " + recipients);
            callback(new FBResult("{\"request\":\"" + Guid.NewGuid().ToString("N") + "\"}"));
        }

        public static void Feed(string toId, string link, string linkName, string linkCaption, string linkDescription, string picture,
                                string mediaSource, string actionName, string actionLink, string reference,
                                Dictionary<string, string[]> properties, FacebookDelegate callback)
        {
            // The picture, mediaSource, actionName, actionLink, reference and properties arguments
            // are ignored here, while the SDK puts them in the feed dialog.
            var wall = (string)(toId == null ? _user : Account(toId))?["name"] ?? toId;
            Debug.Log("FB: post on " + wall + "'s wall: \"" + linkName + "\" \"" + linkDescription + "\" " + link);
            callback(new FBResult("{\"id\":\"" + Guid.NewGuid().ToString("N") + "\"}"));
        }

        private static JsonNode Account(string id) => _accounts.FirstOrDefault(a => (string)a["id"] == id);

        private static JsonObject Person(JsonNode account, bool asFriend)
        {
            var person = new JsonObject
            {
                ["id"] = (string)account["id"],
                ["name"] = (string)account["name"],
                ["first_name"] = (string)account["first_name"],
                ["gender"] = (string)account["gender"],
                ["picture"] = new JsonObject { ["data"] = new JsonObject { ["url"] = (string)account["picture"] } }
            };
            if (asFriend && (bool)account["installed"])
            {
                person["installed"] = true;
            }
            return person;
        }
    }
}
