using UnityEngine;
using System.Collections;

public class PlayerMarker : MonoBehaviour {
	
	public GameObject AvatarPosition;
	public string URL;
	
	private tk2dSprite _sprite;
	
	/// <summary>
	/// A null URL means there is no avatar to show, so the marker removes itself.
	/// </summary>
	void Start () {
		if(URL != null)
		{
			StartCoroutine(LoadAvatar());
		}
		else
		{
			Destroy(gameObject);
		}
	}
	
	void OnDestroy()
	{
		// Both are only set after a successful download. The collection built from the texture is
		// destroyed along with the sprite.
		if(_sprite != null && _sprite.Collection != null)
		{
			DestroyObject(_sprite.Collection.gameObject);
			DestroyObject(_sprite.gameObject);
		}
	}
	
	public IEnumerator LoadAvatar()
	{
		WWW www = new WWW(URL);
		yield return www;
		
		if(www.error == null)
		{
			// At 100 pixels per meter with the anchor at the texture centre, a 50x50 avatar is 0.5
			// units wide and centred on AvatarPosition.
			// Each read of www.texture makes a new texture, so it is read once.
			Texture2D texture = www.texture;
			GameObject spriteObject = tk2dSprite.CreateFromTexture(texture, tk2dSpriteCollectionSize.PixelsPerMeter(100), new Rect(0, 0, texture.width, texture.height), new Vector2(texture.width / 2, texture.height / 2));
			
			spriteObject.name = "Avatar";
			spriteObject.transform.parent = transform;
			spriteObject.transform.localPosition = AvatarPosition.transform.localPosition;
			
			_sprite = spriteObject.GetComponent<tk2dSprite>();
			_sprite.renderer.sortingOrder = 9;
		}
		else
		{
			// A failed download removes the whole marker, not just the avatar.
			DestroyObject(gameObject);
		}
	}
}
