/*
 * Tests reachability reporting, CheckConnection's ping and the hotspot query, steering each
 * through values set on Host.
 */
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

public class DeviceTests : GameTest
{
	[Fact]
	public void PingLoopReportsEachChangeOnceAndCheckConnectionPingsMappedAddresses()
	{
		Scenes.Start();
		Host.Frames(2);
		Host.reachability = NetworkReachability.NotReachable;
		Host.Frames(2);
		Host.reachability = NetworkReachability.ReachableViaCarrierDataNetwork;
		Host.Frames(2);
		// Start reports True, NotReachable reports False, and the carrier network reports True
		// again, which gives counts of 2 and 1.
		Assert.Equal(2, Count(Log, "internet_connect_changed True"));
		Assert.Equal(1, Count(Log, "internet_connect_changed False"));

		bool? online = null;
		NetworkManager.Instance.CheckConnection(r => online = r, 1f);
		// Nothing is mapped yet for the pinged address, so the result stays unset until the
		// one-second timeout passes and then is false.
		Host.Frames(0.9f);
		Assert.Null(online);
		Host.Frames(0.2f);
		Assert.False(online);

		Host.reachability = NetworkReachability.NotReachable;
		online = null;
		NetworkManager.Instance.CheckConnection(r => online = r);
		// While unreachable, the answer is false on the next frame, with no wait.
		Host.Frame();
		Assert.False(online);

		Host.reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		var listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		// Points the pinged address at the listener so the ping can succeed.
		Host.addresses["4.2.2.1"] = "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
		online = null;
		NetworkManager.Instance.CheckConnection(r => online = r);
		Until(() => online == true);

		bool? retried = null;
		NetworkManager.Instance.OnConnectionRetry("");
		NetworkManager.Instance.onRetryCallback = r => retried = r;
		NetworkManager.Instance.OnConnectionRetry("");
		Until(() => retried == true);
		listener.Stop();
	}

	[Fact]
	public void HotspotStateComesFromTheDeviceAndAFailedCallGivesFalse()
	{
		Host.wifiApEnabled = true;
		Assert.True(WiFiAPManager.IsWiFiAPEnabled());
		Host.wifiApEnabled = false;
		Assert.False(WiFiAPManager.IsWiFiAPEnabled());
		Host.wifiApEnabled = null;
		Assert.False(WiFiAPManager.IsWiFiAPEnabled());
		Assert.Contains("SecurityException", Log);
	}
}
