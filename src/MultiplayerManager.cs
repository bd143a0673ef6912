using System.Collections;
using System.Collections.Generic;
using CaldeZa;
using ProtoBuf;
using UnityEngine;
using Zenject;

namespace Disconnectmaster
{
	[ProtoContract]
	public class InputMessage
	{
		[ProtoMember(1)] public int keys;
	}

	/// <summary>
	/// Online play: a link to the game server that the lobby names. The game's own frames are
	/// group 0. An app opened by a deep link such as phoenix://join?domain=127.0.0.1&port=5000
	/// joins that lobby when the menu raises "StartJoinOnlineMultiplayer".
	/// </summary>
	public class MultiplayerManager : MonoBehaviour
	{
		public const int CMD_READY = 1;
		public const int CMD_INPUT = 2;

		public static MultiplayerManager Instance { get; private set; }
		public readonly ConnectionManager connection = new ConnectionManager();
		[Inject] GameManager gameManager;
		[Inject] SceneOpener sceneOpener;

		void Awake()
		{
			Instance = this;
		}

		void OnEnable()
		{
			EventManager.StartListening("StartJoinOnlineMultiplayer", JoinFromDeepLink);
		}

		void OnDisable()
		{
			EventManager.StopListening("StartJoinOnlineMultiplayer", JoinFromDeepLink);
		}

		void JoinFromDeepLink()
		{
			var url = Application.absoluteURL;
			if (string.IsNullOrEmpty(url))
				return;
			var lobby = new LoobyDataResult();
			foreach (var pair in url.Substring(url.IndexOf('?') + 1).Split('&'))
			{
				var field = pair.Split('=');
				if (field[0] == "domain")
					lobby.domain = field[1];
				else if (field[0] == "port")
					lobby.port = int.Parse(field[1]);
			}
			Connect(lobby);
			StartCoroutine(StartGameWhenConnected());
		}

		IEnumerator StartGameWhenConnected()
		{
			while (connection.state == NetworkStatus.CONNECTING)
				yield return null;
			if (connection.state != NetworkStatus.CONNECTED)
			{
				PhoenixDebug.Log("Join online multiplayer FAILED: " + connection.netEvent);
				yield break;
			}
			gameManager.ModePlay = GameManager.PlayingMode.Multiplayer_Online;
			sceneOpener.OpenScene("Loading");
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
