using System.Diagnostics;
using System.Threading;
using Disconnectmaster;

public partial class PhoenixManager
{
	/// <summary>
	/// The emulator thread: steps the emulator under the render lock at the target rate, and once
	/// a second puts the measured rate in fpsMessage.
	/// </summary>
	public abstract class PhoenixLoop : PhoenixUpdater
	{
		protected readonly PhoenixManager manager;
		protected readonly Emulator emulator;

		protected PhoenixLoop(PhoenixManager manager, Emulator emulator)
		{
			this.manager = manager;
			this.emulator = emulator;
		}

		protected abstract void Step();

		public override void Update()
		{
			var clock = Stopwatch.StartNew();
			long frames = 0, second = 0, framesThisSecond = 0;
			while (!threadShouldStop)
			{
				lock (manager.lockPhoenixObj)
				{
					Step();
				}
				frames++;
				framesThisSecond++;
				if (clock.ElapsedMilliseconds / 1000 > second)
				{
					second = clock.ElapsedMilliseconds / 1000;
					fpsMessage = "FPS: " + framesThisSecond;
					framesThisSecond = 0;
				}
				var wait = frames * 1000 / manager.WRAPPER_TARGET_FPS - clock.ElapsedMilliseconds;
				if (wait > 0)
					Thread.Sleep((int)wait);
			}
		}
	}

	public class PhoenixUpdateSingle : PhoenixLoop
	{
		public PhoenixUpdateSingle(PhoenixManager manager, Emulator emulator) : base(manager, emulator) { }

		protected override void Step()
		{
			emulator.UpdateSinglePlayer();
		}
	}

	/// <summary>Online: the local keys are player 1's, the other client's frames player 2's.</summary>
	public class PhoenixUpdateMultiPlayer : PhoenixLoop
	{
		readonly MultiplayerManager multiplayer;

		public PhoenixUpdateMultiPlayer(PhoenixManager manager, MultiplayerManager multiplayer, Emulator emulator) : base(manager, emulator)
		{
			this.multiplayer = multiplayer;
		}

		protected override void Step()
		{
			emulator.UpdateInput(0, manager.inputController.PlayerKeys[0]);
			foreach (var msg in multiplayer.getRcvMsgs())
			{
				if (msg.commandId == MultiplayerManager.CMD_INPUT)
					emulator.UpdateInput(1, msg.getMessage<InputMessage>().keys);
			}
			emulator.UpdateSinglePlayer();
		}
	}
}
