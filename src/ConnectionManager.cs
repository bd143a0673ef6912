/*
 * Keeps one TCP link to a server and turns its byte stream into SocketMessage objects that another
 * thread collects by polling. Connect or Reconnect resets the parse state and starts an
 * asynchronous IPv4 connect. ConnectCallback retries once over IPv6 before reporting failure, and
 * on success starts the read loop. ReceiveReadCallback cuts length-prefixed frames out of the
 * buffer and files each decoded message in one of two locked lists, which getRcvMsgs and
 * getRcvPheonixMsgs hand over whole. state and netEvent are written from socket callback threads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Security.Authentication;
using ProtoBuf;

public class ConnectionManager
{

	private TcpClient client;
	private NetworkStream stream;
	
	private NetworkStatus _state;
	private NetworkEvent _netEvent;

	public NetworkStatus state{ get { return _state; } internal set { _state = value; } }
	public NetworkEvent netEvent{ get { return _netEvent; } internal set { _netEvent = value; } }

	private bool isIp6;
	private string ip;
	private int port;

	private const int BUFFER_SIZE = 1024 * 1024;
	/// <summary>
	/// Count of bytes at the front of buffer that are received but not yet consumed; a partial
	/// frame stays there between reads.
	/// </summary>
	private int receivedByte = 0;

	private object rcvMsgLocker = new object();
	private List<SocketMessage> rcvmsgs = new List<SocketMessage>();

	private object rcvPheonexMsgLocker = new object();
	private List<SocketMessage> rcvPheonexMsgs = new List<SocketMessage>();

	private byte[] buffer = new byte[BUFFER_SIZE];

	/// <summary>
	/// Body length of the frame being read, or -1 when the next bytes are a length prefix; it
	/// survives across reads, so a body split over several reads resumes without its prefix being
	/// read again.
	/// </summary>
	private int msgLen = -1;
		
	public ConnectionManager()
	{
		
	}

	public void Connect(string ip, int port)
	{
		this.ip = ip;
		this.port = port;
		rcvmsgs.Clear();
		rcvPheonexMsgs.Clear();
		msgLen = -1;
		receivedByte = 0;
		// Set before connecting: the callback may report first, on another thread.
		state = NetworkStatus.CONNECTING;
		_netEvent = NetworkEvent.CONNECTING;
		this.doConnect(false);
		PhoenixDebug.Log("Connect Multi server start...............");
	}

	public void Reconnect()
	{
		rcvmsgs.Clear();
		rcvPheonexMsgs.Clear();
		this.msgLen = -1;
		this.receivedByte = 0;
		// Set before connecting: the callback may report first, on another thread.
		state = NetworkStatus.CONNECTING;
		_netEvent = NetworkEvent.CONNECTING;
		this.doConnect(false);
		PhoenixDebug.Log("Connect Multi server start...............");
	}

	public void Disconnect(bool fireEvent)
	{
		state = NetworkStatus.NONE;
		if(client != null)
		{
			if (fireEvent) {
				_netEvent = NetworkEvent.CONNECTION_LOST;
			}
			PhoenixDebug.Log("Connect Multi server LOST");
			this.client.Close ();
			this.client = null;
			lock (rcvMsgLocker) {
				rcvmsgs.Clear();
			}
			lock (rcvPheonexMsgLocker) {
				rcvPheonexMsgs.Clear();
			}
		}
	}

	/// send message
	public void sendMessage<T>(int group, int command, T msg)
	{
		var data = SocketMessage.ToArray<T>(group, command, msg);
		stream.BeginWrite(data, 0, data.Length, null, null);
	}

	public void sendMessage(int group, int command)
	{
		var data = SocketMessage.ToArray(group, command);
		stream.BeginWrite(data, 0, data.Length, null, null);
	}

	/// <summary>
	/// Swaps in a fresh list under the lock, so the caller owns the returned list while the read
	/// thread appends to the new one.
	/// </summary>
	public List<SocketMessage> getRcvMsgs()
	{
		lock (this.rcvMsgLocker) {
			List<SocketMessage> tmps = this.rcvmsgs;
			this.rcvmsgs = new List<SocketMessage> ();
			return tmps;
		}
	}

	public List<SocketMessage> getRcvPheonixMsgs()
	{
		lock(this.rcvPheonexMsgLocker) {
			List<SocketMessage> tmps = this.rcvPheonexMsgs;
			this.rcvPheonexMsgs = new List<SocketMessage>();
			return tmps;
		}

	}

	private void doConnect(bool isIp6)
	{
		this.isIp6 = isIp6;
		if (this.isIp6) {
			client = new TcpClient (System.Net.Sockets.AddressFamily.InterNetworkV6);
		} else {
			client = new TcpClient ();
		}
		client.BeginConnect (ip, port, new AsyncCallback (ConnectCallback), client);
	}

	private void ConnectCallback(IAsyncResult result)
	{
		try
		{
			TcpClient tempClient = (TcpClient)result.AsyncState;
			try {
				tempClient.EndConnect(result);
			} catch (SocketException) {
				// A refused or unreachable attempt leaves tempClient unconnected, for the IPv6 retry below.
			}
			if (tempClient.Connected)
			{
				stream = tempClient.GetStream();
				// The read carries its client, so a read of an earlier link cannot drop a newer one.
				stream.BeginRead(buffer, receivedByte, BUFFER_SIZE - receivedByte, new AsyncCallback(ReceiveReadCallback), tempClient);
				state = NetworkStatus.CONNECTED;
				_netEvent = NetworkEvent.CONNECTED;
				PhoenixDebug.Log("Connect Multi server SUCCESS");
			}
			else if (!isIp6) {
				this.doConnect (true);
			} else {
				state = NetworkStatus.NONE;
				_netEvent = NetworkEvent.CONNECTION_FAILED;
				PhoenixDebug.Log("Connect Multi server FAILED");
			}
		}
		catch(Exception _ex)
		{
			state = NetworkStatus.NONE;
			_netEvent = NetworkEvent.CONNECTION_FAILED;
			PhoenixDebug.Log("Connect Multi server FAILED with error " + _ex.ToString());
		}

	}

	private void ReceiveReadCallback(IAsyncResult AR)
	{
		try
		{
			int byteReceive = stream.EndRead(AR);
			// A zero-byte read means the peer closed the link; throwing routes it through the
			// catch below.
			if (byteReceive <= 0) {
				throw new System.Exception("Stream ended!");
			}
			receivedByte += byteReceive;
			long processBuff = 0;
			using (MemoryStream ms = new MemoryStream(buffer, 0, receivedByte))
			{
				do
				{
					if (msgLen < 0)
					{
						try {
							// The Base128 varint prefix gives the frame length, which counts the
							// group byte plus the payload.
							ProtoBuf.Serializer.TryReadLengthPrefix(ms, ProtoBuf.PrefixStyle.Base128, out msgLen);
						} catch (EndOfStreamException) {
							msgLen = -1;
						}
						if (msgLen < 0) {
							break;
						}
						// processBuff moves only past a whole prefix, so a prefix split across
						// reads stays in the buffer and is parsed again next time.
						processBuff = ms.Position;
					}
					// A zero-length frame has no group byte and becomes an empty message.
					if (msgLen == 0) {
						addReceiveMessage (new SocketMessage ());
						msgLen = -1;
					} else if (ms.Length - ms.Position >= msgLen) {
						// Example: prefix 5 then 5 bytes, so one group byte is read, msgLen drops
						// to 4 and 4 payload bytes are decoded; a frame of length 1 holds only the
						// group byte.
						int group = ms.ReadByte ();
						msgLen--;
						if (msgLen > 0) {
							byte[] data = new byte[msgLen];
							ms.Read (data, 0, msgLen);
							this.addReceiveMessage (SocketMessage.decode (group, data));
						} else {
							this.addReceiveMessage (SocketMessage.decode (group));
						}
						processBuff = ms.Position;
						msgLen = -1;
					} else {
						// The body has not fully arrived, so msgLen stays set for the next read.
						break;
					}
				} while (ms.Length - ms.Position > 0);
				ms.Close();
				// With 10 bytes held and 7 consumed, receivedByte becomes 3 and those 3 bytes move
				// to the start, where the next read appends.
				if (processBuff > 0)
				{
					receivedByte -= (int)processBuff;
					Buffer.BlockCopy(buffer, (int)processBuff, buffer, 0, receivedByte);
				}
				stream.BeginRead(buffer, receivedByte, BUFFER_SIZE - receivedByte, new AsyncCallback(ReceiveReadCallback), AR.AsyncState);
			}
		}
		catch (Exception ex)
		{
			if(ex.InnerException != null)
			{
				PhoenixDebug.Log("Socket Exception: " + ex.InnerException);
			}
			else
			{
				PhoenixDebug.Log("Socket Exception: " + ex.Message);
			}
			if (AR.AsyncState == client)
				Disconnect(true);
			return;
		}
	}

	/// <summary>
	/// Messages whose groupId is 0 go to the Pheonex list and all others to the general list.
	/// </summary>
	private void addReceiveMessage(SocketMessage msg)
	{
		if(msg.groupId == 0) {
			lock(rcvPheonexMsgLocker) {
				rcvPheonexMsgs.Add(msg);
			}
		} else {
			lock(rcvMsgLocker) {
				rcvmsgs.Add(msg);
			}
		}
	}
}
