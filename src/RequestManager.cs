using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using HTTP;
using RestKit;

public enum RequestChainType
{
    ChainAndFetch
}

/// <summary>
/// Sends the kids' pending changes to the account server and fetches its answer. An account with
/// no token sends nothing: its changes stay in the user file, flagged for a later sync. Requests
/// are answered before the call returns.
/// </summary>
public class RequestManager
{
    private static readonly object locker = new object();
    private static volatile RequestManager instance;

    /// <summary>
    /// The account server's address (such as "http://127.0.0.1:5000"), from the environment
    /// variable BUSGAME_ACCOUNT_SERVER or set by the host. With none, a connected account's
    /// requests fail and its changes stay flagged.
    /// </summary>
    public static string serverUrl = Environment.GetEnvironmentVariable("BUSGAME_ACCOUNT_SERVER");

    private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

    private RequestManager()
    {
    }

    public static RequestManager Instance
    {
        get
        {
            if (instance == null)
            {
                lock (locker)
                {
                    if (instance == null)
                    {
                        instance = new RequestManager();
                    }
                }
            }
            return instance;
        }
    }

    /// <summary>
    /// Sends each kid whose change the server has not received (created, updated or deleted), in
    /// the list's order, and marks it sent. The chain stops at the first failure, leaving the rest
    /// flagged. When all went through, ChainAndFetch hands the server's kids to
    /// AccountManager.UpdateUserData, which decides whether they replace the local ones, and all
    /// kids are marked sent.
    /// </summary>
    public void RequestChain(Action callback, RequestChainType type)
    {
        AccountManager account = AccountManager.Instance;
        if (account.IsConnected())
        {
            bool allSent = true;
            foreach (KidData kid in account.ListKids().ToList())
            {
                if (kid.flagSend != KidFlagSend.STATE_SEND && kid.FlagUpdate != KidFlagUpdate.STATE_NONE && !SendKid(kid))
                {
                    allSent = false;
                    break;
                }
            }
            account.SaveUserData();
            if (allSent)
            {
                if (type == RequestChainType.ChainAndFetch)
                {
                    FetchKids();
                }
                // The server now holds every kid as the device does.
                account.SetAllKidsSent();
            }
        }
        if (callback != null)
        {
            callback();
        }
    }

    public void RequestDriversLicense(string json, Action<ResponseRequest> callback)
    {
        callback(Send(RequestTask.DriverLicense, HttpMethod.Post, "/license", json));
    }

    /// <summary>
    /// A kid the server does not know yet is created and takes the server's id; a deleted kid is
    /// dropped from the list once the server has deleted it (at once if the server never had it).
    /// </summary>
    private bool SendKid(KidData kid)
    {
        List<KidData> kids = AccountManager.Instance.user.kids;
        if (kid.FlagUpdate == KidFlagUpdate.STATE_DELETE)
        {
            if (KidData.hasValidID(kid) && !Send(RequestTask.DeleteKid, HttpMethod.Delete, "/kids/" + kid.id, null).SuccessRequest())
            {
                return false;
            }
            kids.Remove(kid);
            return true;
        }

        ResponseRequest response;
        if (kid.FlagUpdate == KidFlagUpdate.STATE_CREATE || !KidData.hasValidID(kid))
        {
            response = Send(RequestTask.CreateKid, HttpMethod.Post, "/kids", EncodeJSON.CreateParam_Kid(kid));
            if (response.SuccessRequest())
            {
                kid.id = (string)JsonNode.Parse(response.Response())["id"];
            }
        }
        else
        {
            response = Send(RequestTask.UpdateKid, HttpMethod.Put, "/kids/" + kid.id, EncodeJSON.CreateParam_Kid(kid));
        }
        if (response.SuccessRequest())
        {
            kid.FlagUpdate = KidFlagUpdate.STATE_NONE;
            kid.flagSend = KidFlagSend.STATE_SEND;
        }
        return response.SuccessRequest();
    }

    /// <summary>
    /// The server's kid matching the current kid (by id, else by first name, else its first kid)
    /// is offered as the current kid.
    /// </summary>
    private void FetchKids()
    {
        ResponseRequest response = Send(RequestTask.FetchKids, HttpMethod.Get, "/kids", null);
        if (!response.SuccessRequest())
        {
            return;
        }
        JsonNode answer = JsonNode.Parse(response.Response());
        List<KidData> kids = answer["kids"].Deserialize<List<KidData>>(EncodeJSON.kidFormat);
        if (kids.Count == 0)
        {
            return;
        }
        KidData current = AccountManager.Instance.user.currentKid;
        KidData serverCurrent = current == null ? null :
            kids.Find(k => KidData.hasValidID(current) && k.id == current.id) ?? kids.Find(k => k.firstname == current.firstname);
        AccountManager.Instance.UpdateUserData((string)answer["email"], kids, serverCurrent ?? kids[0]);
    }

    /// <summary>
    /// The account's token goes in the Authorization header. A failure (no server, no answer or an
    /// error status) gives a response whose error message starts with the status code, if any.
    /// </summary>
    private ResponseRequest Send(RequestTask task, HttpMethod method, string path, string json)
    {
        if (string.IsNullOrEmpty(serverUrl))
        {
            return new ResponseRequest(task, null, new HTTPException("No account server set"));
        }
        try
        {
            HttpRequestMessage request = new HttpRequestMessage(method, serverUrl.TrimEnd('/') + path);
            request.Headers.TryAddWithoutValidation("Authorization", "Token " + AccountManager.Instance.TokenAccount());
            if (json != null)
            {
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            }
            using (HttpResponseMessage answer = client.Send(request))
            {
                string body = new StreamReader(answer.Content.ReadAsStream()).ReadToEnd();
                HTTPException error = answer.IsSuccessStatusCode ? null : new HTTPException((int)answer.StatusCode + " " + answer.ReasonPhrase);
                return new ResponseRequest(task, body, error);
            }
        }
        catch (Exception e) when (e is HttpRequestException || e is OperationCanceledException)
        {
            return new ResponseRequest(task, null, new HTTPException(e.Message));
        }
    }
}
