/*
 * Uploads a score with a GET request: the static AddNewHighscore runs a coroutine on the one
 * instance kept across scene loads, which requests WebURL followed by "add/", the URL-escaped
 * name, a slash and the score, then logs success or the request's error.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Sends entries to the online score board at WebURL.
/// </summary>
public class Highscores : MonoBehaviour
{
    public static Highscores Control;

    public string WebURL;

    void Awake()
    {
        if (Control == null)
        {
            DontDestroyOnLoad(gameObject);
            Control = this;
        }
        else if (Control != this)
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Needs an instance whose Awake has already run; until then Control is null.
    /// </summary>
    public static void AddNewHighscore(string username, int score)
    {
        Control.StartCoroutine(Control.UploadNewHighscore(username, score));
    }

    IEnumerator UploadNewHighscore(string username, int score)
    {
        UnityWebRequest Request = UnityWebRequest.Get(WebURL + "add/" + UnityWebRequest.EscapeURL(username) + "/" + score);
        yield return Request.SendWebRequest();

        if (string.IsNullOrEmpty(Request.error))
            Debug.Log("Upload Successful");
        else
            Debug.Log("Error uploading: " + Request.error);
    }
}
