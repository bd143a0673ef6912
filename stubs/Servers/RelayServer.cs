// Stand-in for the multiplayer game server: a relay on loopback. Each group-0 frame that one client
// sends goes to every other client; other frames are dropped.
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

public class RelayServer
{
	readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
	readonly List<NetworkStream> clients = new List<NetworkStream>();
	public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

	public RelayServer()
	{
		listener.Start();
		Task.Run(async () =>
		{
			while (true)
			{
				var stream = (await listener.AcceptTcpClientAsync()).GetStream();
				lock (clients) clients.Add(stream);
				_ = Task.Run(() => Relay(stream));
			}
		});
	}

	void Relay(NetworkStream from)
	{
		try
		{
			while (true)
			{
				var frame = new MemoryStream();
				int length = 0, shift = 0, b;
				do
				{
					b = Read(from);
					frame.WriteByte((byte)b);
					length |= (b & 0x7F) << shift;
					shift += 7;
				} while ((b & 0x80) != 0);
				for (var i = 0; i < length; i++) frame.WriteByte((byte)Read(from));
				if (length == 0 || frame.GetBuffer()[frame.Length - length] != 0) continue;
				lock (clients)
					foreach (var to in clients)
						if (to != from) to.Write(frame.ToArray());
			}
		}
		catch (IOException) { }
		lock (clients) clients.Remove(from);
	}

	static int Read(Stream s)
	{
		var b = s.ReadByte();
		return b < 0 ? throw new IOException("closed") : b;
	}

	public void Stop() => listener.Stop();
}
