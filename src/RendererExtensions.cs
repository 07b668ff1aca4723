using UnityEngine;

/// <summary>
/// Visibility of a renderer from a camera, used to ignore taps and to loop parallax parts.
/// </summary>
public static class RendererExtensions
{
    /// <summary>
    /// True when the renderer's bounds overlap the camera's view, even in part.
    /// </summary>
    public static bool IsVisibleFrom(this Renderer renderer, Camera camera)
    {
        Vector3 min = camera.WorldToViewportPoint(renderer.bounds.min);
        Vector3 max = camera.WorldToViewportPoint(renderer.bounds.max);
        return min.x < 1f && max.x > 0f && min.y < 1f && max.y > 0f;
    }
}
