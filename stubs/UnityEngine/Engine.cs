// Stand-in for the Unity engine's services (time, application, logging, resources, textures,
// input, player prefs, JSON, Ping, WWW) and for the Android device that AndroidJavaObject reaches.
// Headless: only the members the game's scripts call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace UnityEngine
{
	public static class Time
	{
		public static float time, realtimeSinceStartup;
	}

	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

	public static class Application
	{
		public static int targetFrameRate;
		/// <summary>The deep link that opened the app; empty when none did. The host sets it.</summary>
		public static string absoluteURL = "";
		public static string persistentDataPath => Path.Combine(Path.GetTempPath(), "phoenix");
		public static NetworkReachability internetReachability => Host.reachability;
		public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);
		public static void Quit()
		{
			Debug.Log("Application.Quit");
			Host.quit = true;
		}
	}

	public static class Debug
	{
		public static void Log(object message) => Console.WriteLine(message);
		/// <summary>
		/// Printed the same as Log; Unity logs it at error level.
		/// </summary>
		public static void LogError(object message) => Console.WriteLine(message);
	}

	public static class Resources
	{
		public static T Load<T>(string path) where T : Object
		{
			var dir = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path));
			var file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault() : null;
			// Any type but TextAsset gives null; Unity also loads textures, sprites, audio and
			// other assets.
			if (file == null || typeof(T) != typeof(TextAsset)) return null;
			return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) } as T;
		}
	}

	public class TextAsset : Object
	{
		public byte[] bytes { get; }
		public string text => System.Text.Encoding.UTF8.GetString(bytes);
		public TextAsset(byte[] bytes) { this.bytes = bytes; }
	}

	public struct Color
	{
		public float r, g, b, a;
		public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
	}

	public struct Vector2
	{
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
	}

	public struct Rect
	{
		public float x, y, width, height;
		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
	}

	public enum TextureFormat { ARGB32, RGB565 }
	public enum TextureWrapMode { Repeat, Clamp }

	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
		public TextureWrapMode wrapMode;
	}

	public class Texture2D : Texture
	{
		Color[] pixels;

		/// <summary>
		/// The format and mipChain arguments are ignored; pixels are kept as Color values whatever
		/// the format.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format = TextureFormat.ARGB32, bool mipChain = false)
		{
			this.width = width;
			this.height = height;
			pixels = new Color[width * height];
		}

		/// <summary>
		/// Returns true whenever decoding does not throw, and keeps rows top row first; Unity
		/// returns false on unreadable data and orders pixels from the bottom row.
		/// </summary>
		public bool LoadImage(byte[] data)
		{
			var img = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
			width = img.Width;
			height = img.Height;
			pixels = new Color[width * height];
			for (var i = 0; i < pixels.Length; i++)
				pixels[i] = new Color(img.Data[i * 4] / 255f, img.Data[i * 4 + 1] / 255f, img.Data[i * 4 + 2] / 255f, img.Data[i * 4 + 3] / 255f);
			return true;
		}

		public Color[] GetPixels() => (Color[])pixels.Clone();
		public void SetPixels(Color[] colors) => pixels = (Color[])colors.Clone();
		/// <summary>
		/// Does nothing; Unity uploads the pixels to the GPU here.
		/// </summary>
		public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		/// <summary>
		/// The pivot is dropped; Unity keeps it on the sprite.
		/// </summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect };
	}

	public class Renderer : Component { }

	public class AudioClip : Object { }

	public enum SleepTimeout { NeverSleep = -1 }

	public static class Screen
	{
		public static SleepTimeout sleepTimeout;
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
	}

	/// <summary>
	/// An ICMP ping on the phone; here a TCP connect to the loopback port that Host.addresses maps
	/// the address to. An address that is not mapped gets no packet and no reply.
	/// </summary>
	public class Ping
	{
		public bool isDone { get; private set; }
		public int time { get; private set; } = -1;
		TcpClient client;

		public Ping(string address)
		{
			if (!Host.addresses.TryGetValue(address, out var target)) return;
			var parts = target.Split(':');
			var watch = System.Diagnostics.Stopwatch.StartNew();
			client = new TcpClient();
			client.ConnectAsync(parts[0], int.Parse(parts[1])).ContinueWith(t =>
			{
				time = t.IsCompletedSuccessfully ? (int)watch.ElapsedMilliseconds : -1;
				client.Dispose();
				isDone = true;
			});
		}

		public void DestroyPing() => client?.Dispose();
	}

	public class AndroidJavaException : Exception
	{
		public AndroidJavaException(string message) : base(message) { }
	}

	/// <summary>The Android device: answers only the Java calls the game makes.</summary>
	public class AndroidJavaObject : IDisposable
	{
		readonly string className;

		public AndroidJavaObject(string className, params object[] args) { this.className = className; }

		public T Call<T>(string method, params object[] args) => (T)Invoke(method, args);
		public T CallStatic<T>(string method, params object[] args) => (T)Invoke(method, args);
		public void CallStatic(string method, params object[] args) => Invoke(method, args);
		public T GetStatic<T>(string field) => (T)Invoke(field, new object[0]);
		public void Dispose() { }

		object Invoke(string method, object[] args)
		{
			switch (className + "." + method)
			{
				case "com.unity3d.player.UnityPlayer.currentActivity": return new AndroidJavaObject("activity");
				case "activity.getSystemService": return new AndroidJavaObject((string)args[0]);
				case "wifi.isWifiApEnabled":
					return Host.wifiApEnabled ?? throw new AndroidJavaException("java.lang.SecurityException: isWifiApEnabled");
				case "activity.moveTaskToBack":
					Debug.Log("Android: task moved to back");
					return true;
				case "android.os.Process.myPid": return Environment.ProcessId;
				case "android.os.Process.killProcess":
					Application.Quit();
					return null;
			}
			throw new AndroidJavaException("java.lang.NoSuchMethodError: " + className + "." + method);
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}

	public static class JsonUtility
	{
		/// <summary>
		/// Newtonsoft also fills properties and dictionaries, which Unity's JsonUtility leaves
		/// untouched.
		/// </summary>
		public static T FromJson<T>(string json) => Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json);
	}

	public static class PlayerPrefs
	{
		/// <summary>
		/// Held in memory only, so nothing survives the process; Unity writes the values to disk.
		/// </summary>
		static Dictionary<string, object> values = new Dictionary<string, object>();
		public static int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out var v) ? (int)v : defaultValue;
		public static void SetInt(string key, int value) => values[key] = value;
		public static string GetString(string key, string defaultValue = "") => values.TryGetValue(key, out var v) ? (string)v : defaultValue;
		public static void SetString(string key, string value) => values[key] = value;
		public static void DeleteAll() => values.Clear();
	}

	public enum KeyCode { None, Escape, Tab, Return, UpArrow, DownArrow, LeftArrow, RightArrow, A, S, D }

	public static class Input
	{
		public static bool GetKeyDown(KeyCode key) => Host.keysDown.Contains(key);
		public static bool GetKey(KeyCode key) => Host.keys.Contains(key);
		public static bool GetButtonDown(string name) => name == "Cancel" && GetKeyDown(KeyCode.Escape);
	}

	public class WWWForm
	{
		public Dictionary<string, string> headers = new Dictionary<string, string> { ["Content-Type"] = "application/x-www-form-urlencoded" };
		/// <summary>
		/// The field is dropped; Unity adds it to the form's data.
		/// </summary>
		public void AddField(string name, string value) { }
	}

	/// <summary>
	/// A web request. Its host goes where Host.addresses maps it, over plain HTTP on loopback; a
	/// host that is not mapped fails as on a phone with no network.
	/// </summary>
	public class WWW : IDisposable
	{
		public bool isDone { get; private set; }
		public string text { get; private set; } = "";
		public string error { get; private set; }

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			var uri = new Uri(url);
			if (!Host.addresses.TryGetValue(uri.Host, out var target))
			{
				error = "Could not resolve host: " + uri.Host;
				isDone = true;
				return;
			}
			// Always a POST; Unity's WWW sends a GET when no post data is given.
			var request = new HttpRequestMessage(HttpMethod.Post, "http://" + target + uri.PathAndQuery) { Content = new ByteArrayContent(postData) };
			foreach (var h in headers)
				if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value)) request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
			Task.Run(async () =>
			{
				try
				{
					using (var client = new HttpClient())
					{
						var response = await client.SendAsync(request);
						text = await response.Content.ReadAsStringAsync();
						if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
					}
				}
				catch (Exception ex) { error = ex.Message; }
				isDone = true;
			});
		}

		public void Dispose() { }
	}
}

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		/// <summary>As in Unity, the scene changes at the end of the frame.</summary>
		public static void LoadScene(string name) => Host.LoadSceneLater(name);
	}
}
