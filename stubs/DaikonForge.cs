// Stand-in for Daikon Forge GUI: the df* controls and tweens the game calls. Nothing is drawn; the
// host prints the controls that are shown.
using System;
using System.Linq;
using UnityEngine;

public class dfControl : MonoBehaviour
{
    public bool IsVisible { get; set; } = true;

    public bool IsEnabled { get; set; } = true;

    public float Opacity { get; set; } = 1f;

    public Vector3 RelativePosition { get; set; }

    public dfControl Parent => transform.parent == null ? null : transform.parent.GetComponent<dfControl>();
}

public class dfLabel : dfControl
{
    public string Text { get; set; } = "";
}

public class dfButton : dfControl
{
}

public class dfPanel : dfControl
{
}

public class dfCheckbox : dfControl
{
    public bool IsChecked { get; set; }
}

public class dfWebSprite : dfControl
{
    public string URL { get; set; }
}

public class dfScrollPanel : dfControl
{
    public dfControl AddPrefab(GameObject prefab)
    {
        var child = (GameObject)Instantiate(prefab);
        child.transform.parent = transform;
        return child.GetComponent<dfControl>();
    }

    public void RemoveChildren()
    {
        while (transform.childCount > 0)
        {
            var child = transform.GetChild(0);
            child.parent = null;
            Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Lines the children up one after another, in their order.
    /// </summary>
    public void PerformLayout()
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            var control = transform.GetChild(i).GetComponent<dfControl>();
            control.RelativePosition = new Vector3(0f, i * 40f, 0f);
        }
    }
}

public class dfCoverflow : dfControl
{
    private int _selectedIndex;

    public event Action<dfCoverflow, int> SelectedIndexChanged;

    public int Count => Enumerable.Range(0, transform.childCount).Count(i => transform.GetChild(i).GetComponent<dfControl>() != null);

    /// <summary>
    /// Kept within 0..Count-1; a change raises SelectedIndexChanged.
    /// </summary>
    public int selectedIndex
    {
        get => _selectedIndex;
        set
        {
            value = Math.Clamp(value, 0, Math.Max(Count - 1, 0));
            if (value != _selectedIndex)
            {
                _selectedIndex = value;
                SelectedIndexChanged?.Invoke(this, value);
            }
        }
    }
}

/// <summary>
/// Play sets the Opacity of the control on its object to EndValue at once.
/// </summary>
public class dfTweenFloat : MonoBehaviour
{
    public float StartValue;
    public float EndValue;

    public void Play() => GetComponent<dfControl>().Opacity = EndValue;

    public void Stop()
    {
    }
}

/// <summary>
/// Play moves the control on its object to EndValue at once.
/// </summary>
public class dfTweenVector3 : MonoBehaviour
{
    public Vector3 EndValue;

    public void Play() => GetComponent<dfControl>().RelativePosition = EndValue;
}
