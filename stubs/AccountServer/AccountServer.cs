// Stand-in for the game's account server (behind RequestManager): a small HTTP server on
// 127.0.0.1, on a free port, started by whoever needs it (a test). It keeps the kids sent to it
// per account token (POST /kids creates and answers the new id, PUT /kids/{id} replaces,
// DELETE /kids/{id} removes, GET /kids answers the account's e-mail and kids), takes a driver's
// licence request (POST /license) and refuses an unknown token with 401 Unauthorized. The token
// comes in the Authorization header ("Token ..."). It records the requests it was sent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

public sealed class AccountServer : IDisposable
{
    class Account
    {
        public string email;
        public readonly List<JsonObject> kids = new List<JsonObject>();
    }

    readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();
    readonly List<string> requests = new List<string>();
    readonly List<JsonObject> licenceRequests = new List<JsonObject>();
    readonly HttpListener listener;
    int nextId = 1;

    /// <summary>Where the server answers, such as "http://127.0.0.1:5000".</summary>
    public readonly string url;

    public AccountServer()
    {
        for (int attempt = 0; ; attempt++)
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            try
            {
                listener.Start();
                url = "http://127.0.0.1:" + port;
                break;
            }
            catch (HttpListenerException) when (attempt < 5)
            {
                listener.Close();   // the port was taken meanwhile: try another
            }
        }
        Task.Run(Serve);
    }

    public void AddAccount(string token, string email)
    {
        lock (accounts) accounts[token] = new Account { email = email };
    }

    /// <summary>The requests received, as "METHOD /path", in order.</summary>
    public List<string> Requests() { lock (accounts) return requests.ToList(); }

    public List<JsonObject> LicenceRequests() { lock (accounts) return licenceRequests.ToList(); }

    /// <summary>The first names of the kids the account holds.</summary>
    public List<string> KidNames(string token)
    {
        lock (accounts) return accounts[token].kids.Select(k => (string)k["firstname"]).ToList();
    }

    public JsonObject Kid(string token, string firstname)
    {
        lock (accounts) return accounts[token].kids.FirstOrDefault(k => (string)k["firstname"] == firstname);
    }

    async Task Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await listener.GetContextAsync(); }
            catch (Exception) { return; }   // stopped
            Answer(context);
        }
    }

    void Answer(HttpListenerContext context)
    {
        HttpListenerRequest request = context.Request;
        string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
        string auth = request.Headers["Authorization"] ?? "";
        string token = auth.StartsWith("Token ") ? auth.Substring(6) : null;
        int status = 200;
        JsonNode answer;
        lock (accounts)
        {
            requests.Add(request.HttpMethod + " " + request.Url.AbsolutePath);
            if (token == null || !accounts.TryGetValue(token, out Account account))
            {
                status = 401;
                answer = new JsonObject { ["error"] = "unauthorized" };
            }
            else
            {
                answer = Handle(account, request.HttpMethod, request.Url.AbsolutePath, body, ref status);
            }
        }
        byte[] bytes = Encoding.UTF8.GetBytes(answer.ToJsonString());
        context.Response.StatusCode = status;
        context.Response.ContentType = "application/json";
        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        context.Response.Close();
    }

    JsonNode Handle(Account account, string method, string path, string body, ref int status)
    {
        string id = path.StartsWith("/kids/") ? path.Substring(6) : null;
        int index = account.kids.FindIndex(k => id != null && (string)k["id"] == id);
        switch (method + " " + (id == null ? path : "/kids/{id}"))
        {
            case "GET /kids":
                return new JsonObject { ["email"] = account.email, ["kids"] = new JsonArray(account.kids.Select(k => k.DeepClone()).ToArray()) };
            case "POST /kids":
                JsonObject created = JsonNode.Parse(body).AsObject();
                created["id"] = (nextId++).ToString();
                account.kids.Add(created);
                return new JsonObject { ["id"] = (string)created["id"] };
            case "PUT /kids/{id}" when index >= 0:
                JsonObject updated = JsonNode.Parse(body).AsObject();
                updated["id"] = id;
                account.kids[index] = updated;
                return new JsonObject { ["id"] = id };
            case "DELETE /kids/{id}" when index >= 0:
                account.kids.RemoveAt(index);
                return new JsonObject { ["id"] = id };
            case "POST /license":
                licenceRequests.Add(JsonNode.Parse(body).AsObject());
                return new JsonObject { ["message"] = "Driver's licence sent to " + account.email };
            default:
                status = 404;
                return new JsonObject { ["error"] = "not found" };
        }
    }

    public void Dispose()
    {
        listener.Close();
    }
}
