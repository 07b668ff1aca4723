/*
 * While enabled, regularly creates a random cloud prefab at the spawner's x and at a random y
 * between MinSpawnY and MaxSpawnY. The clouds are not tracked after they are created.
 */
using System;
using UnityEngine;

public class CloudSpawner : MonoBehaviour
{
    public GameObject[] CloudPrefabs;

    public float MinSpawnY;

    public float MaxSpawnY;

    public float TimeForSpawn;

    private float _timeRemaining;

    private bool _enabled;

    private void Start()
    {
        _timeRemaining = 0f;
        _timeRemaining = 0f;
        _enabled = false;
    }

    private void Update()
    {
        if (!_enabled)
        {
            return;
        }

        // The countdown starts at 0, so the first cloud appears on the first enabled frame and
        // then one every TimeForSpawn seconds. The timer keeps its value while disabled.
        _timeRemaining -= Time.deltaTime;
        if (_timeRemaining <= 0f)
        {
            _timeRemaining = TimeForSpawn;
            SpawnCloud();
        }
    }

    public void SetEnabled(bool enabled)
    {
        _enabled = enabled;
    }

    public void StopSpawn()
    {
        _enabled = false;
    }

    public void StartSpawn()
    {
        _enabled = true;
    }

    private void SpawnCloud()
    {
        var cloud = Instantiate(CloudPrefabs[UnityEngine.Random.Range(0, CloudPrefabs.Length)]) as GameObject;
        cloud.transform.position = new Vector2(transform.position.x,
                                               UnityEngine.Random.Range(MinSpawnY, MaxSpawnY));
    }
}
