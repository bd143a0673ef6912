/*
 * Checks that MyImageLoader puts a texture on an Image or a SpriteRenderer, that loaders of the
 * same path share one texture, and that the texture is freed with the last loader holding it.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ImageTests : GameTest
{
	static MyImageLoader Loader(LoaderType type, string path)
	{
		var go = new GameObject(path);
		if (type == LoaderType.IMAGE) go.AddComponent<Image>();
		else go.AddComponent<SpriteRenderer>();
		var loader = go.AddComponent<MyImageLoader>();
		loader.m_Type = type;
		loader.m_Path = path;
		loader.m_NativeSize = true;
		return loader;
	}

	[Fact]
	public void LoadersShowSharedTexturesAndTheControllerFillsItsLists()
	{
		Scenes.Start();
		Assert.Equal(2, MyImageController.Instance.m_ListSpriteArcade.Count);
		Assert.Equal(2, MyImageController.Instance.m_ListSpriteModern.Count);
		Assert.Equal(2, MyImageController.Instance.m_ListSpriteJoy.Count);

		MyImageLoader image = null, renderer = null, missing = null, idle = null;
		Host.Build(() =>
		{
			image = Loader(LoaderType.IMAGE, "Textures/probe");
			renderer = Loader(LoaderType.RENDERER, "Textures/probe");
			missing = Loader(LoaderType.IMAGE, "Textures/none");
			idle = Loader(LoaderType.IMAGE, "Textures/probe");
			idle.m_NeedCall = true;
		});
		Host.Frame();
		var sprite = image.GetComponent<Image>().sprite;
		// The probe texture is 3 by 2, and m_NativeSize carries the 2 into the Image's height.
		Assert.Equal(3, sprite.rect.width);
		Assert.Equal(2, image.GetComponent<Image>().rectTransform.sizeDelta.y);
		Assert.Same(sprite.texture, renderer.GetComponent<SpriteRenderer>().sprite.texture);
		Assert.Null(missing.GetComponent<Image>().sprite);

		image.Clear();
		Assert.Null(image.GetComponent<Image>().sprite);
		image.Refresh();
		Assert.Same(sprite.texture, image.GetComponent<Image>().sprite.texture);

		// idle never loaded, since it has m_NeedCall set, so after idle and image are gone the
		// renderer still holds the texture. Destroying the renderer drops the last holder, and the
		// texture then compares equal to null.
		Object.Destroy(idle.gameObject);
		Object.Destroy(image.gameObject);
		Assert.True(sprite.texture != null);
		Object.Destroy(renderer.gameObject);
		Assert.True(sprite.texture == null);
	}
}
