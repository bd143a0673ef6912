/*
 * Drives a ConnectionManager against a loopback TcpListener, with the test acting as the server. A
 * frame is a length prefix, a group byte, a command byte and a body; in these tests group 0
 * messages come out of getRcvPheonixMsgs and the rest out of getRcvMsgs. Until runs frames while
 * it polls, so connection events show up in netEvent and state.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ProtoBuf;
using Xunit;

[ProtoContract]
public class Probe
{
	[ProtoMember(1)] public int Value;
}

public class ConnectionTests : GameTest
{
	[Fact]
	public void FramesComeInAndGoOutUntilTheLinkCloses()
	{
		var listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		var port = ((IPEndPoint)listener.LocalEndpoint).Port;
		var connection = new ConnectionManager();
		connection.Connect("127.0.0.1", port);
		var server = listener.AcceptTcpClient();
		var stream = server.GetStream();
		Until(() => connection.netEvent == NetworkEvent.CONNECTED);
		Assert.Equal(NetworkStatus.CONNECTED, connection.state);

		// Group 0 with a body, group 4 without, an empty frame, one cut in two, two in one write.
		stream.Write(new byte[] { 4, 0, 5, 9, 8, 2, 4, 7, 0, 3, 0 });
		// Read as [4|0,5,9,8] group 0 command 5 body 9,8; [2|4,7] group 4 command 7; [0] the empty
		// frame, expected as group 0 command 0; [3|0,…] is cut, its 6,2 arriving with [2|1,3] in
		// the next write. The pause keeps the two writes in separate reads.
		Thread.Sleep(50);
		stream.Write(new byte[] { 6, 2, 2, 1, 3 });
		var phoenix = new System.Collections.Generic.List<SocketMessage>();
		var other = new System.Collections.Generic.List<SocketMessage>();
		Until(() =>
		{
			phoenix.AddRange(connection.getRcvPheonixMsgs());
			other.AddRange(connection.getRcvMsgs());
			return phoenix.Count + other.Count == 5;
		});
		Assert.Equal(new[] { 5, 0, 6 }, phoenix.Select(m => m.commandId));
		Assert.Equal(new byte[] { 9, 8 }, phoenix[0].data);
		Assert.Equal(new byte[] { 2 }, phoenix[2].data);
		Assert.Equal(new[] { 4, 1 }, other.Select(m => m.groupId));
		Assert.Equal(new[] { 7, 3 }, other.Select(m => m.commandId));
		Assert.Empty(other[0].data);

		// Expected bytes are length 5, group 2, command 9, then the protobuf body 8,172,2: field
		// 1's varint tag, then 300 in base 128 (172 is 44 with the continuation bit, plus 2×128).
		// Then 2,3,1 for the bodyless message.
		connection.sendMessage(2, 9, new Probe { Value = 300 });
		connection.sendMessage(3, 1);
		var received = new byte[64];
		var n = 0;
		while (n < 8) n += stream.Read(received, n, received.Length - n);
		Assert.Equal(new byte[] { 5, 2, 9, 8, 172, 2, 2, 3, 1 }.Take(n), received.Take(n));
		var decoded = SocketMessage.decode(received[1], received.Skip(2).Take(4).ToArray());
		Assert.Equal(300, decoded.getMessage<Probe>().Value);

		server.Close();
		Until(() => connection.netEvent == NetworkEvent.CONNECTION_LOST);

		connection.Reconnect();
		var old = listener.AcceptTcpClient();
		Until(() => connection.netEvent == NetworkEvent.CONNECTED);

		// Joining again over a live link: the old link's read ends later and leaves the new one up.
		connection.Connect("127.0.0.1", port);
		stream = listener.AcceptTcpClient().GetStream();
		Until(() => connection.state == NetworkStatus.CONNECTED);
		old.Close();
		Thread.Sleep(50);
		stream.Write(new byte[] { 2, 0, 1 });
		var count = 0;
		// Stops on the first message or on a dropped link, and the assert tells the two apart.
		Until(() => (count += connection.getRcvPheonixMsgs().Count) == 1 || connection.state != NetworkStatus.CONNECTED);
		Assert.Equal(NetworkStatus.CONNECTED, connection.state);
		listener.Stop();

		var closed = new ConnectionManager();
		closed.Connect("127.0.0.1", port);
		Until(() => closed.netEvent == NetworkEvent.CONNECTION_FAILED);
	}

	[Fact]
	public void ALengthPrefixSplitAcrossTwoReadsWaitsForItsSecondByte()
	{
		var listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		var connection = new ConnectionManager();
		connection.Connect("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
		var stream = listener.AcceptTcpClient().GetStream();
		Until(() => connection.state == NetworkStatus.CONNECTED);
		// 0x82 then 0x01 is a base-128 length, 2 + 1×128 = 130: group 0, command 7 and 128 body
		// bytes. The pause makes the first byte arrive alone.
		stream.Write(new byte[] { 0x82 });
		Thread.Sleep(50);
		stream.Write(new byte[] { 0x01, 0, 7 }.Concat(new byte[128]).ToArray());
		var received = new System.Collections.Generic.List<SocketMessage>();
		Until(() =>
		{
			received.AddRange(connection.getRcvPheonixMsgs());
			return received.Count > 0 || connection.state != NetworkStatus.CONNECTED;
		});
		Assert.Equal(7, received.Single().commandId);
		Assert.Equal(128, received[0].data.Length);
		listener.Stop();
	}
}
