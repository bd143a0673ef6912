using System.IO;
using System.Linq;

/// <summary>
/// One frame of the multiplayer protocol: a Base128 length, one group byte, one command byte, then
/// the protobuf body. The length counts the group and command bytes.
/// </summary>
public class SocketMessage
{
	public int groupId;
	public int commandId;
	public byte[] data = new byte[0];

	public T getMessage<T>()
	{
		using (var ms = new MemoryStream(data))
		{
			return ProtoBuf.Serializer.Deserialize<T>(ms);
		}
	}

	public static byte[] ToArray<T>(int group, int command, T msg)
	{
		using (var body = new MemoryStream())
		{
			ProtoBuf.Serializer.Serialize(body, msg);
			return Frame(group, command, body.ToArray());
		}
	}

	public static byte[] ToArray(int group, int command)
	{
		return Frame(group, command, new byte[0]);
	}

	static byte[] Frame(int group, int command, byte[] body)
	{
		var ms = new MemoryStream();
		uint len = (uint)body.Length + 2;
		for (; len >= 0x80; len >>= 7)
		{
			ms.WriteByte((byte)(len | 0x80));
		}
		ms.WriteByte((byte)len);
		ms.WriteByte((byte)group);
		ms.WriteByte((byte)command);
		ms.Write(body, 0, body.Length);
		return ms.ToArray();
	}

	/// <summary>data holds the command byte, then the body.</summary>
	public static SocketMessage decode(int group, byte[] data)
	{
		return new SocketMessage { groupId = group, commandId = data[0], data = data.Skip(1).ToArray() };
	}

	public static SocketMessage decode(int group)
	{
		return new SocketMessage { groupId = group };
	}
}
