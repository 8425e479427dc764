/*
 * Singleton that reports gameplay events as HTTP GET requests. Each request carries the app
 * version, a random per-launch session id and an optional label and parameter, and is sent only
 * when the device is on a local-area network. Each request runs as a coroutine, and m_pending
 * counts those still in flight, which IsPending exposes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Send Events to BelbeRio 
/// </summary>
public class GoogleAnalytics : MonoBehaviour
{
    public static GoogleAnalytics Instance;

    public string AppVersion;

	int m_sessionId;
    int m_pending;

    void Awake()
    {
        // A later duplicate is destroyed at once, keeping the first instance and its session id.
        if (Instance)
        {
            DestroyImmediate(this.gameObject);
        }
        else
        {
            DontDestroyOnLoad(this.gameObject);
            m_sessionId = Random.Range(0, System.Int32.MaxValue);
            Instance = this;
        }
    }

	public static bool IsPending
    {
        get { return Instance != null && Instance.m_pending > 0; }
    }

    public static void LogEvent(string eventName)
    {
        LogEvent(eventName, string.Empty);
    }
    public static void LogEvent(string eventName, string label)
    {
        LogEvent(eventName, label, string.Empty);
    }
    public static void LogEvent(string eventName, string label, string param)
    {
        if (null == Instance)
            return;
        // Events sent over a mobile-data connection or with no connection are dropped without
        // notice.
        if (Application.internetReachability != NetworkReachability.ReachableViaLocalAreaNetwork)
            return;

        Instance.LogEventInternal(eventName, label, param);
    }

    private void LogEventInternal(string eventName, string label, string param)
    {
	    string url = string.Format( "http://belberio.com/test/event2.php?ver={0}&id={1}&event={2}", Instance.AppVersion, Instance.m_sessionId, System.Uri.EscapeDataString(eventName) );
        // An empty label or param is left out of the query; eventName, label and param are
        // URL-escaped.
        if (string.Empty != label)
            url += "&label=" + System.Uri.EscapeDataString(label);
        if (string.Empty != param)
            url += "&param=" + System.Uri.EscapeDataString(param);

        Debug.LogWarning(url);

        StartCoroutine(MakeRequest(url));
    }

    IEnumerator MakeRequest(string url)
    {
        // The counter covers the time the request is in flight, whatever its result.
        m_pending++;

        WWW request = new WWW(url);
        yield return request;

        m_pending--;

        if (request.error == null)
        {
            // Success is judged by a STATUS header in the response, and either outcome is only
            // logged.
            if (request.responseHeaders.ContainsKey("STATUS"))
                Debug.LogWarning(request.responseHeaders["STATUS"]);
            else
                Debug.LogWarning("Event failed to send to Google");
        }
        else
        {
            Debug.LogWarning(request.error.ToString());
        }


    }
}
