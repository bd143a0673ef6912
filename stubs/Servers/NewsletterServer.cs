// Stand-in for the newsletter list service, on loopback. It keeps the list's members; a POST to
// .../members/ with {"email_address", "status"} adds one, and a second sign-up of one address or
// a malformed address gets the service's error JSON with a title.
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

public class NewsletterServer
{
	readonly HttpListener listener = new HttpListener();
	public readonly HashSet<string> members = new HashSet<string>();
	public int Port { get; }

	public NewsletterServer()
	{
		var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		Port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
		listener.Start();
		Task.Run(async () =>
		{
			while (listener.IsListening)
			{
				var context = await listener.GetContextAsync();
				lock (members) Answer(context);
			}
		});
	}

	void Answer(HttpListenerContext context)
	{
		var (status, body) = Handle(context.Request);
		context.Response.StatusCode = status;
		context.Response.ContentType = "application/json";
		using (var writer = new StreamWriter(context.Response.OutputStream)) writer.Write(body.ToString());
	}

	(int, JObject) Handle(HttpListenerRequest request)
	{
		if (request.HttpMethod != "POST" || !request.Url.AbsolutePath.EndsWith("/members/"))
			return Error(404, "Resource Not Found", "The requested resource could not be found.");
		// Only the presence of an Authorization header is checked; the real service also rejects a
		// key it does not know.
		if (request.Headers["Authorization"] == null)
			return Error(401, "API Key Missing", "Your request did not include an API key.");
		JObject member;
		try { member = JObject.Parse(new StreamReader(request.InputStream).ReadToEnd()); }
		catch (Newtonsoft.Json.JsonException) { return Error(400, "Invalid Resource", "The resource submitted could not be validated."); }
		var email = (string)member["email_address"] ?? "";
		if (!Regex.IsMatch(email, @"^[^@\s""]+@[^@\s""]+\.[^@\s""]+$"))
			return Error(400, "Invalid Resource", "Please provide a valid email address.");
		if (!members.Add(email.ToLowerInvariant()))
			return Error(400, "Member Exists", email + " is already a list member.");
		// The reply holds only the address and status, where the real service returns the whole
		// member record.
		return (200, new JObject { ["email_address"] = email, ["status"] = member["status"] });
	}

	static (int, JObject) Error(int status, string title, string detail) =>
		(status, new JObject { ["type"] = "error", ["title"] = title, ["status"] = status, ["detail"] = detail, ["instance"] = "" });

	public void Stop() => listener.Stop();
}
