// Stand-in for Loom: actions queued from any thread run in order in its Update, on the main
// thread. Its object is made on first use and kept across scenes.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Loom : MonoBehaviour
{
    private static readonly object _lock = new object();
    private static Loom _current;
    private readonly List<Action> _actions = new List<Action>();

    public static void QueueOnMainThread(Action action)
    {
        lock (_lock)
        {
            if (_current == null)
            {
                var container = new GameObject("Loom");
                DontDestroyOnLoad(container);
                _current = container.AddComponent<Loom>();
            }
            _current._actions.Add(action);
        }
    }

    private void Update()
    {
        Action[] actions;
        lock (_lock)
        {
            actions = _actions.ToArray();
            _actions.Clear();
        }
        foreach (var action in actions)
        {
            action();
        }
    }
}
