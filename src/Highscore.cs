/*
 * Serializable value pair holding a username and its integer score.
 */
using UnityEngine;

[System.Serializable]
public struct Highscore
{
    public string username;
    public int score;

    public Highscore(string _username, int _score)
    {
        username = _username;
        score = _score;
    }
}
