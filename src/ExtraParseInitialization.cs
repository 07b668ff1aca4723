/*
 * Registers the Score and Leaderboard subclasses with Parse when this object awakes.
 */
using Parse;
using UnityEngine;

public class ExtraParseInitialization : MonoBehaviour
{
    private void Awake()
    {
        ParseObject.RegisterSubclass<Score>();
        ParseObject.RegisterSubclass<Leaderboard>();
    }
}
