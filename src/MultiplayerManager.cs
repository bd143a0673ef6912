using System.Collections.Generic;
using CaldeZa;
using ProtoBuf;
using UnityEngine;

namespace Disconnectmaster
{
	[ProtoContract]
	public class InputMessage
	{
		[ProtoMember(1)] public int keys;
	}

	/// <summary>
	/// Online play: a link to the game server that the lobby names. The game's own frames are
	/// group 0.
	/// </summary>
	public class MultiplayerManager : MonoBehaviour
	{
		public const int CMD_READY = 1;
		public const int CMD_INPUT = 2;

		public static MultiplayerManager Instance { get; private set; }
		public readonly ConnectionManager connection = new ConnectionManager();

		void Awake()
		{
			Instance = this;
		}

		public void Connect(LoobyDataResult lobby)
		{
			connection.Connect(lobby.domain, lobby.port);
		}

		public void sendReady()
		{
			connection.sendMessage(0, CMD_READY);
		}

		public void sendInput(int keys)
		{
			connection.sendMessage(0, CMD_INPUT, new InputMessage { keys = keys });
		}

		/// <summary>The game frames received since the last call.</summary>
		public List<SocketMessage> getRcvMsgs()
		{
			return connection.getRcvPheonixMsgs();
		}

		void OnDestroy()
		{
			connection.Disconnect(false);
		}
	}
}
