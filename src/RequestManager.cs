using System;

public enum RequestChainType
{
    ChainAndFetch
}

/// <summary>
/// Sends the kids' pending changes to the account server and fetches its answer. An account with
/// no token sends nothing: its changes stay in the user file, flagged for a later sync.
/// </summary>
public class RequestManager
{
    private static readonly object locker = new object();
    private static volatile RequestManager instance;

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
    /// An account with no token has no server to sync with: nothing is sent and the callback is
    /// called at once. (The connected path comes with the account server.)
    /// </summary>
    public void RequestChain(Action callback, RequestChainType type)
    {
        if (!AccountManager.Instance.IsConnected() && callback != null)
        {
            callback();
        }
    }
}
