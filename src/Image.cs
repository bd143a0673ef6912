/*
 * Loads images stored as raw bytes in Resources into textures and shares them through a static,
 * reference-counted cache. MyImageController, a singleton kept across scenes, has the loader on
 * its own object fill three sprite lists at startup from text files of file names. Other
 * MyImageLoader components show one cached texture on a SpriteRenderer or UI Image. They take a
 * reference when they load it and release it in OnDestroy, and the texture is destroyed once its
 * count reaches zero.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.IO;

public class MyImageController : MonoBehaviour
{
	public List<Sprite> m_ListSpriteArcade;
	public List<Sprite> m_ListSpriteModern;
	public List<Sprite> m_ListSpriteJoy;
	private static MyImageController m_Instance;

	public static MyImageController Instance { get { return m_Instance; } }

    // Use this for initialization
    private void Awake()
	{
		m_Instance = this;
		DontDestroyOnLoad(this);
		// Instance must be set first because LoadSplash writes the lists through it; the lists are
		// filled only if that loader has m_IsSplash set.
		GetComponent<MyImageLoader>().LoadSplash();
	}
}

public class ExternalTexture
{
	public Texture2D texture;
	public string path;
	public int refCount;
}

public class MyImageLoader : MonoBehaviour
{
	/// <summary>
	/// Shared by every loader; each entry's refCount counts GetTextureFromCache hits not yet
	/// matched by RemoveTexture.
	/// </summary>
	static List<ExternalTexture> m_TextureList = new List<ExternalTexture>();
	public LoaderType m_Type;
	public string m_Path;
	public bool m_NativeSize;
	bool m_Loaded;

	public bool m_NeedCall;
	public bool m_IsSplash;

	private List<Sprite> LoadListTextureFromTextFile(string textfilePath, string dataPath)
	{
		List<Sprite> listSprite = new List<Sprite>();
		// Each line of the text asset names a file under dataPath; Trim also strips a trailing
		// carriage return.
		var fileNameList = Resources.Load<TextAsset>(textfilePath).text.Split('\n');
		for (var i = 0; i < fileNameList.Length; i++)
		{
			var filename = fileNameList[i].Trim();
			// The empty line after a final newline names no file.
			if (filename.Length == 0)
				continue;
			var texture = GetTextureFromCache(dataPath + '/' + filename);
			var s = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(.5f, .5f));
			listSprite.Add(s);
		}

		return listSprite;
	}

	// Use this for initialization
	private void Start()
	{
		if(m_IsSplash)
		{
			return;
		}

		// With m_NeedCall set, loading waits for an explicit Refresh.
		if(!m_NeedCall)
		{
			// Releasing the held reference first keeps the count at one per loader when loading
			// again.
			if (m_Loaded)
			{
				OnDestroy();
			}
			LoadTextureFromBytesFile(m_Path);
		}
	}

	public void LoadSplash()
	{
		if(m_IsSplash)
		{
			MyImageController.Instance.m_ListSpriteArcade = LoadListTextureFromTextFile("Textures/Controllers/PathStringArcade", "Textures/Controllers/Arcade");
			MyImageController.Instance.m_ListSpriteModern = LoadListTextureFromTextFile("Textures/Controllers/PathStringModern", "Textures/Controllers/Modern");
			MyImageController.Instance.m_ListSpriteJoy = LoadListTextureFromTextFile("Textures/Controllers/PathStringJoy", "Textures/Controllers/Joy");
		}
	}

	public void Refresh()
	{
		if (m_Loaded)
		{
			OnDestroy();
		}
		LoadTextureFromBytesFile(m_Path);
	}

	public Texture2D GetTextureFromCache(string path)
	{
		// Matching is by exact path string; a hit adds a reference and returns the shared texture.
		for (int i = 0; i < m_TextureList.Count; i++)
		{
			if (m_TextureList[i].path.Equals(path))
			{
				m_TextureList[i].refCount++;
				return m_TextureList[i].texture;
			}
		}

		TextAsset img = Resources.Load<TextAsset>(path);

		if (img != null)
		{
			// The bytes are decoded into a temporary texture and then copied pixel by pixel into a
			// fresh ARGB32 texture. Apply with true as its second argument makes the copy
			// non-readable, dropping its CPU-side pixel copy.
			var temp = new Texture2D(0, 0, TextureFormat.ARGB32, false);
			temp.wrapMode = TextureWrapMode.Clamp;
			temp.LoadImage(img.bytes);
			// The name is the part after the last slash, so "Textures/Controllers/Joy/x.png" gives
			// "x.png".
			if (path.Contains("/")) {
				var p = path.Split('/');
				temp.name = p [p.Length - 1];
			} else {
				temp.name = path;
			}
			Texture2D finalTexture = new Texture2D(temp.width, temp.height, TextureFormat.ARGB32, false);
			finalTexture.wrapMode = TextureWrapMode.Clamp;
			finalTexture.SetPixels(temp.GetPixels());
			finalTexture.Apply(false, true);
			if (path.Contains("/")) {
				var p = path.Split('/');
				finalTexture.name = p [p.Length - 1];
			} else {
				finalTexture.name = path;
			}
			DestroyImmediate(temp);
			ExternalTexture ex = new ExternalTexture();
			ex.texture = finalTexture;
			ex.path = path;
			ex.refCount = 1;
			m_TextureList.Add(ex);
			return finalTexture;
		}
		// A missing resource returns null and adds no cache entry.
		return null;
	}

	public void RemoveTexture(string path) 
	{
		for (int i = 0; i < m_TextureList.Count; i++)
		{
			if (m_TextureList[i].path.Equals(path))
			{
				// When the last reference goes, the texture is destroyed and its entry dropped; a
				// path not in the cache is ignored.
				m_TextureList[i].refCount--;

				if (m_TextureList[i].refCount <= 0)
				{
					Destroy(m_TextureList[i].texture);
					m_TextureList.RemoveAt(i);
				}

				break;
			}
		}
	}

	public void LoadTextureFromBytesFile(string path)
	{
		var tex = GetTextureFromCache(path);

		if(tex != null)
		{
			if(m_Type == LoaderType.RENDERER)
			{
				var tempSprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(.5f, .5f));
				GetComponent<SpriteRenderer>().sprite = tempSprite;
			}
			else if(m_Type == LoaderType.IMAGE)
			{
				var tempSprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(.5f, .5f));
				GetComponent<Image>().sprite = tempSprite;
				if(m_NativeSize)
				{
					GetComponent<Image>().SetNativeSize();
				}
			}
			// m_Loaded stays false when the resource is missing, so no reference is released for
			// it later.
			m_Loaded = true;
		}
	}

	/// <summary>
	/// Only unassigns the sprite; the cache reference stays held until OnDestroy or Refresh.
	/// </summary>
	public void Clear()
	{
		if (m_Type == LoaderType.RENDERER)
		{
			GetComponent<SpriteRenderer>().sprite = null;
		}
		else if (m_Type == LoaderType.IMAGE)
		{
			GetComponent<Image>().sprite = null;
		}
	}

	public void OnDestroy()
	{
		// Only a loader that holds a reference releases one.
		if (m_Loaded)
			RemoveTexture(m_Path);
		m_Loaded = false;
	}
}
