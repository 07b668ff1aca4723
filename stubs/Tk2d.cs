// Stand-in for 2D Toolkit: a sprite made from a texture is an object with a Renderer of the
// texture's size in world units, and its own collection object.
using UnityEngine;

public class tk2dSpriteCollectionSize
{
    private float _pixelsPerMeter;

    public static tk2dSpriteCollectionSize PixelsPerMeter(float pixelsPerMeter) => new tk2dSpriteCollectionSize { _pixelsPerMeter = pixelsPerMeter };

    internal Vector2 ToUnits(Rect region) => new Vector2(region.width / _pixelsPerMeter, region.height / _pixelsPerMeter);
}

public class tk2dSpriteCollectionData : MonoBehaviour
{
}

public class tk2dSprite : MonoBehaviour
{
    public tk2dSpriteCollectionData Collection;

    public static GameObject CreateFromTexture(Texture2D texture, tk2dSpriteCollectionSize size, Rect region, Vector2 anchor)
    {
        var sprite = new GameObject("Sprite").AddComponent<tk2dSprite>();
        sprite.Collection = new GameObject("SpriteCollection").AddComponent<tk2dSpriteCollectionData>();
        sprite.gameObject.AddComponent<Renderer>().size = size.ToUnits(region);
        return sprite.gameObject;
    }
}
