using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Spawns the tree prefab at this object's x and at a random y within the set range, every
/// TimeForSpawn seconds while enabled, and puts a friend's avatar on the tree where the player's
/// total would reach that friend's.
/// </summary>
public class TreeSpawner : MonoBehaviour
{
    public GameObject TreePrefab;

    public float MinSpawnY;

    public float MaxSpawnY;

    public float TimeForSpawn;

    /// <summary>
    /// The friends' leaderboard, set by GameManager when it arrives.
    /// </summary>
    public List<Leaderboard> Scores;

    /// <summary>
    /// The player's total so far in this run, set by GameManager.
    /// </summary>
    public int CurrentScore;

    private float _timeRemaining;

    private bool _enabled;

    private readonly List<GameObject> _trees = new List<GameObject>();

    private void Update()
    {
        if (!_enabled)
        {
            return;
        }

        _timeRemaining -= Time.deltaTime;
        if (_timeRemaining <= 0f)
        {
            _timeRemaining = TimeForSpawn;
            SpawnTree();
        }
    }

    /// <summary>
    /// Also stops or restarts the trees already spawned, so they halt on pause and at the end of a
    /// run.
    /// </summary>
    public void SetEnabled(bool enabled)
    {
        _enabled = enabled;
        _trees.RemoveAll(tree => tree == null);
        foreach (var tree in _trees)
        {
            tree.GetComponent<Scrollable>().Running = enabled;
        }
    }

    /// <summary>
    /// Removes the spawned trees; the next run starts its count and its first tree at once.
    /// </summary>
    public void Reset()
    {
        foreach (var tree in _trees)
        {
            Destroy(tree);
        }
        _trees.Clear();
        _timeRemaining = 0f;
        CurrentScore = 0;
    }

    private void SpawnTree()
    {
        // The total the player holds on passing this tree: one more than now for each tree not
        // yet passed, this one included. A passed tree has lost its TrunkHole.
        _trees.RemoveAll(tree => tree == null);
        int treeTotal = CurrentScore + 1;
        foreach (var tree in _trees)
        {
            if (HasTrunkHole(tree))
            {
                treeTotal++;
            }
        }

        var newTree = Instantiate(TreePrefab) as GameObject;
        newTree.transform.position = new Vector2(transform.position.x,
                                                 UnityEngine.Random.Range(MinSpawnY, MaxSpawnY));
        _trees.Add(newTree);
        // The marker removes itself in its Start when no friend is reached here.
        newTree.GetComponentInChildren<PlayerMarker>().URL = FriendPictureForTotal(treeTotal);
    }

    private static bool HasTrunkHole(GameObject tree)
    {
        for (int i = 0; i < tree.transform.childCount; i++)
        {
            if (tree.transform.GetChild(i).tag.Equals("TrunkHole"))
            {
                return true;
            }
        }
        return false;
    }

    private string FriendPictureForTotal(int total)
    {
        if (Scores != null)
        {
            foreach (var score in Scores)
            {
                var friend = SocialManager.Instance.GetFriendForFacebookId(score.User.Get<string>("fbId"));
                if (score.Total == total && friend != null)
                {
                    return friend.PictureUrl;
                }
            }
        }
        return null;
    }
}
