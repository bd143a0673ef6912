/*
 * Tracks whether the device has a network and tests real reachability by pinging fixed DNS server
 * addresses. _PingLoop, started in Start, polls the reachability flag once a second in real time
 * and tells AnalyticsManager only when it changes. CheckConnection runs _Ping as a coroutine.
 * _Ping calls the given action exactly once: with true as soon as any ping answers, or with false
 * on timeout or when there is no network.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

public class NetworkManager : MonoBehaviour
{
    #region Property

    [Inject] private AnalyticsManager mAnalyticsManager;

    private static NetworkManager mInstance = null;
    /// <summary>
    /// Reflects only the platform's reachability flag, not whether any host answers.
    /// </summary>
    public bool IsConnect => Application.internetReachability != NetworkReachability.NotReachable;
    public static NetworkManager Instance => mInstance;
    private bool mIsConnecting;
    private readonly string[] GLOBAL_DNS = { "8.8.8.8", "208.67.222.222", "8.26.56.26", "4.2.2.1" };
    private readonly string[] LOCAL_DNS = { "203.162.4.191", "203.113.131.1", "210.245.24.20" };
    public Action<bool> onRetryCallback;

    #endregion

    #region System

    private void Awake()
    {
        mInstance = this;
    }

    private void Start()
    {
        mIsConnecting = false;
        // Falls back to finding the core object by name when injection left the field empty.
        if (mAnalyticsManager == null)
            mAnalyticsManager = GameObject.Find("GameCore(Clone)").GetComponent<AnalyticsManager>();
        
        StartCoroutine(_PingLoop());
    }

    #endregion

    #region Public Method

    /// <summary>
    /// Kiểm tra kết nối Internet hoặc Wifi có thể sử dụng được hay không
    /// true : có thể kết nối được ra bên ngoài
    /// false: Không thể kết nối
    /// </summary>
    public void CheckConnection(Action<bool> action, float timeout = 5.0f)
    {
        if (action != null)
            StartCoroutine(_Ping(action, timeout));
    }
    /// <summary>
    /// The data argument is not used; the check runs only when onRetryCallback is set, and reports
    /// to it.
    /// </summary>
    public void OnConnectionRetry(string data)
    {
        if(onRetryCallback != null)
            this.CheckConnection(this.onRetryCallback);
    }

    #endregion

    #region Private Method

    private IEnumerator _PingLoop()
    {
        while (true)
        {
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                // mIsConnecting holds the last seen state, so analytics hears only changes;
                // because the flag starts false, the first pass reports true when online but
                // nothing when offline.
                if (mIsConnecting)
                {
                    mAnalyticsManager.OnInternetConnectChanged(false);
                }
                mIsConnecting = false;
                yield return new WaitForSecondsRealtime(1f);
            }
            else
            {
                if (!mIsConnecting)
                {
                    mAnalyticsManager.OnInternetConnectChanged(true);
                }
                mIsConnecting = true;
                yield return new WaitForSecondsRealtime(1f);
            }
        }
    }

    private IEnumerator _Ping(Action<bool> action, float timeout = 5.0f)
    {
        //Additional flag to prevent calling actions twice in some scenarios.
        var isConnect = false;

        //True if mobile network is active(on)
        if (Application.internetReachability != NetworkReachability.NotReachable)
        {
            // Local addresses fill the first slots and global ones follow, so 3 + 4 = 7 pings
            // start at once.
            var pings = new Ping[LOCAL_DNS.Length + GLOBAL_DNS.Length];

            for (var i = 0; i < LOCAL_DNS.Length; i++)
            {
                pings[i] = new Ping(LOCAL_DNS[i]);
            }

            for (var i = 0; i < GLOBAL_DNS.Length; i++)
            {
                pings[LOCAL_DNS.Length + i] = new Ping(GLOBAL_DNS[i]);
            }

            var deadline = Time.realtimeSinceStartup + timeout;
            // Real time, so a zero timeScale does not stop the timeout.
            while (!isConnect && Time.realtimeSinceStartup < deadline)
            {
                for (var i = 0; i < pings.Length; i++)
                {
                    // A ping counts as answered once it is done with a non-negative time; a done
                    // ping with a negative time is skipped.
                    if (!pings[i].isDone || pings[i].time < 0) continue;
                    isConnect = true;
                    action(true);
                    break;
                }

                // Waits one frame between polls of the pings.
                if (!isConnect)
                    yield return null;
            }

            // Every ping is destroyed, whether or not one answered.
            foreach (var ping in pings)
                ping.DestroyPing();
        }

        if(!isConnect)
            action(false);
    }

    #endregion
}
