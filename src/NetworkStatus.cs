/// <summary>
/// Connection states, and the events reported as a connection changes.
/// </summary>
public enum NetworkStatus
{
	NONE,
	CONNECTING,
	CONNECTED
}

public enum NetworkEvent
{
	NONE,
	CONNECTING,
	CONNECTED,
	CONNECTION_LOST,
	CONNECTION_FAILED
}
