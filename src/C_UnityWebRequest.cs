using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Sends the game's HTTP requests without making the caller wait: each GET runs in a coroutine on
/// this singleton, and a failed one is logged.
/// </summary>
public class C_UnityWebRequest : MonoSingleton<C_UnityWebRequest>
{
    public Coroutine Get(string url)
    {
        return StartCoroutine(SendGet(url));
    }

    private static IEnumerator SendGet(string url)
    {
        using (var request = UnityWebRequest.Get(url))
        {
            yield return request.SendWebRequest();
            if (request.result != UnityWebRequest.Result.Success)
                Debug.LogWarning("GET " + url + " failed: " + request.error);
        }
    }
}
