/*
 * Login is sent as a form POST carrying the stored device id, results and history as GET queries
 * with the dates joined in as given, and claim as a form POST. Every call goes through Send, which
 * adds the stored bearer token for all but login, applies Config.requestTimeout and hands the
 * request to the callback whatever the outcome.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

// The game server's endpoints under Config.api: each request is sent, yielded and handed to the callback.
public class Web
{
    public IEnumerator Login(string username, string password, Action<UnityWebRequest> callback)
    {
        WWWForm form = new WWWForm();
        form.AddField("username", username);
        form.AddField("password", password);
        form.AddField("deviceid", PlayerPrefs.GetString("deviceid"));
        return Send(UnityWebRequest.Post(Config.api + "login", form), false, callback);
    }

    public IEnumerator result(string date, Action<UnityWebRequest> callback)
    {
        return Send(UnityWebRequest.Get(Config.api + "result?date=" + date), true, callback);
    }

    public IEnumerator gameHistory(string fromDate, string toDate, Action<UnityWebRequest> callback)
    {
        return Send(UnityWebRequest.Get(Config.api + "gameHistory?from=" + fromDate + "&to=" + toDate), true, callback);
    }

    public IEnumerator Claim(string txnId, Action<UnityWebRequest> callback)
    {
        WWWForm form = new WWWForm();
        form.AddField("txnId", txnId);
        return Send(UnityWebRequest.Post(Config.api + "claim", form), true, callback);
    }

    IEnumerator Send(UnityWebRequest www, bool authorized, Action<UnityWebRequest> callback)
    {
        if (authorized)
        {
            www.SetRequestHeader("Authorization", "Bearer " + PlayerPrefs.GetString("token"));
        }
        www.timeout = Config.requestTimeout;
        // Send is an iterator, so nothing is sent until the returned enumerator is first advanced,
        // as StartCoroutine does. The callback runs only after this yield.
        yield return www.SendWebRequest();
        callback(www);
    }
}
