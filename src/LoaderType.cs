/// <summary>
/// Two loader kinds: image or renderer.
/// </summary>
public enum LoaderType
{
	IMAGE,
	RENDERER
}
