// Plain stand-in of the Facebook SDK (FB, FBResult, Facebook.HttpMethod, Facebook.MiniJSON.Json):
// only what bcFaceBook calls. Sign-in works only for the account that the setting FB_ACCOUNT
// names (path of a JSON file with id, first_name, last_name and friends, each with the same
// three) or that a test sets; signed in, FB.API answers the profile query from that account.
// Init completes on a later frame; every other answer comes at once. As the SDK does, a sign-in
// lasts across starts until a logout: the signed-in id is kept in the data folder, and Init signs
// back in while the account still has that id.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;

public class FBResult
{
    internal FBResult(string text, string error)
    {
        Text = text;
        Error = error;
    }

    public string Error { get; }
    public string Text { get; }
}

public static class FB
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isGameShown);
    public delegate void FacebookDelegate(FBResult result);

    internal const string signInUnavailable = "Facebook sign-in is not available: no account is set (FB_ACCOUNT).";
    internal const string notSignedIn = "Not signed in to Facebook.";

    // Set only by a test: the account to sign in with, in the FB_ACCOUNT file's form; it wins over FB_ACCOUNT.
    internal static string accountJson;
    // What AppRequest and Feed sent, one line each.
    internal static readonly List<string> sent = new List<string>();
    private static JsonElement account;

    public static bool IsInitialized { get; private set; }
    public static bool IsLoggedIn { get; private set; }
    public static string UserId { get; private set; } = string.Empty;

    private static string SessionPath
    {
        get { return Path.Combine(UnityEngine.Application.persistentDataPath, "facebook_session"); }
    }

    internal static void Reset()
    {
        accountJson = null;
        sent.Clear();
        IsInitialized = false;
        Forget();
    }

    public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity)
    {
        UnityEngine.EngineHost.Later(0f, () =>
        {
            IsInitialized = true;
            if (File.Exists(SessionPath) && SignIn() == null && UserId != File.ReadAllText(SessionPath))
            {
                Forget();
            }
            onInitComplete?.Invoke();
        });
    }

    public static void Login(string scope, FacebookDelegate callback)
    {
        string error = SignIn();
        if (error != null)
        {
            callback?.Invoke(new FBResult(null, error));
            return;
        }
        File.WriteAllText(SessionPath, UserId);
        callback?.Invoke(new FBResult(new JsonObject { ["user_id"] = UserId }.ToJsonString(), null));
    }

    // Signs in with the set account: null, or what went wrong.
    private static string SignIn()
    {
        string json = accountJson;
        string path = Environment.GetEnvironmentVariable("FB_ACCOUNT");
        if (json == null && !string.IsNullOrEmpty(path) && File.Exists(path))
        {
            json = File.ReadAllText(path);
        }
        if (json == null)
        {
            return signInUnavailable;
        }
        try
        {
            using (JsonDocument doc = JsonDocument.Parse(json))
            {
                account = doc.RootElement.Clone();
            }
        }
        catch (JsonException e)
        {
            return "Facebook sign-in failed: the account is not valid JSON (" + e.Message + ")";
        }
        IsLoggedIn = true;
        UserId = Field(account, "id");
        return null;
    }

    public static void Logout()
    {
        Forget();
        File.Delete(SessionPath);
    }

    private static void Forget()
    {
        IsLoggedIn = false;
        UserId = string.Empty;
        account = default;
    }

    public static void API(string query, Facebook.HttpMethod method, FacebookDelegate callback)
    {
        FBResult result;
        if (!IsLoggedIn)
        {
            result = new FBResult(null, notSignedIn);
        }
        else if (method == Facebook.HttpMethod.GET && ("/" + query.Split('?')[0].TrimEnd('/')).EndsWith("/me"))
        {
            // The profile with the friends, as "/me?fields=...,friends...(...)" asks.
            JsonObject me = Person(account);
            JsonArray data = new JsonArray();
            if (account.TryGetProperty("friends", out JsonElement friends) && friends.ValueKind == JsonValueKind.Array)
            {
                foreach (JsonElement friend in friends.EnumerateArray())
                {
                    data.Add(Person(friend));
                }
            }
            me["friends"] = new JsonObject { ["data"] = data };
            result = new FBResult(me.ToJsonString(), null);
        }
        else
        {
            result = new FBResult(null, "Unsupported query: " + query);
        }
        callback?.Invoke(result);
    }

    public static void AppRequest(string message, string[] to, List<object> filters, string[] excludeIds,
        int? maxRecipients, string data, string title, FacebookDelegate callback)
    {
        if (!IsLoggedIn)
        {
            callback?.Invoke(new FBResult(null, notSignedIn));
            return;
        }
        sent.Add("AppRequest " + title + ": " + message);
        callback?.Invoke(new FBResult(new JsonObject { ["request"] = sent.Count.ToString(), ["to"] = new JsonArray() }.ToJsonString(), null));
    }

    public static void Feed(string toId, string link, string linkName, string linkCaption, string linkDescription,
        string picture, string mediaSource, string actionName, string actionLink, string reference,
        Dictionary<string, string[]> properties, FacebookDelegate callback)
    {
        if (!IsLoggedIn)
        {
            callback?.Invoke(new FBResult(null, notSignedIn));
            return;
        }
        sent.Add("Feed " + linkName + ": " + link);
        callback?.Invoke(new FBResult(new JsonObject { ["id"] = UserId + "_" + sent.Count }.ToJsonString(), null));
    }

    private static JsonObject Person(JsonElement e)
    {
        return new JsonObject
        {
            ["id"] = Field(e, "id"),
            ["first_name"] = Field(e, "first_name"),
            ["last_name"] = Field(e, "last_name"),
        };
    }

    private static string Field(JsonElement e, string name)
    {
        return e.TryGetProperty(name, out JsonElement value) ? value.ToString() : string.Empty;
    }
}

namespace Facebook
{
    public enum HttpMethod { GET, POST, DELETE }
}

namespace Facebook.MiniJSON
{
    public static class Json
    {
        // Objects become Dictionary<string, object>, arrays List<object>, numbers long or double.
        public static object Deserialize(string json)
        {
            if (json == null)
            {
                return null;
            }
            try
            {
                using (JsonDocument doc = JsonDocument.Parse(json))
                {
                    return ToObject(doc.RootElement);
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static object ToObject(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    Dictionary<string, object> dict = new Dictionary<string, object>();
                    foreach (JsonProperty p in e.EnumerateObject())
                    {
                        dict[p.Name] = ToObject(p.Value);
                    }
                    return dict;
                case JsonValueKind.Array:
                    List<object> list = new List<object>();
                    foreach (JsonElement item in e.EnumerateArray())
                    {
                        list.Add(ToObject(item));
                    }
                    return list;
                case JsonValueKind.String:
                    return e.GetString();
                case JsonValueKind.Number:
                    return e.TryGetInt64(out long l) ? (object)l : e.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }
    }
}
