/// <summary>
/// Tracks whether the device is online by polling on a coroutine. Each pass combines Unity's
/// reachability check with an HTTP probe whose body must contain OK. OnConnectionEstablished and
/// OnConnectionLost are raised only when the state changes, and the delay before the next pass is
/// adjusted. Initialize must run first to start the loop on GlobalDispatcher's shared
/// MonoBehaviour. SuggestNetworkIsOffline shortens the delay and queues an extra test.
/// </summary>
public static class NetworkMonitor 
{
    public static System.Action OnConnectionEstablished = delegate { /*no op */ };
    public static System.Action OnConnectionLost = delegate { /*no op */ };

    private const string ConnectivityTestResponse = @"OK";
    private const float minNetworkTestDelay = 1f;
    private const float maxNetworkTestDelay = 10f;

	/// <summary>
	/// Starts false, so the first successful pass counts as a change and fires
	/// OnConnectionEstablished.
	/// </summary>
	private static bool connectionAvailable = false;
    public static bool ConnectionAvailable
	{
		get { return connectionAvailable; }
	}

	private static bool connectivityTestPassed = false;

    private static bool networkTestEnabled = true;
    public static bool NetworkTestEnabled
    {
        get { return networkTestEnabled; }
        set { networkTestEnabled = value; }
    }

    /// <summary>
    /// Seconds between passes, kept between 1 and 10. While online it sits at 10; while offline it
    /// grows by one per failed pass.
    /// </summary>
    private static float networkTestDelay = minNetworkTestDelay;

	public static void Initialize() {
		networkTestDelay = minNetworkTestDelay;

        // jump start the Unity connection monitor
		UnityEngine.Network.TestConnection();

        GlobalDispatcher.SharedMonoBehavior.StartCoroutine(LoopNetworkTest());
	} // func

	public static void SuggestNetworkIsOffline() {
		// this helps us pick up on offline states sooner.
		networkTestDelay = minNetworkTestDelay;
        
        ParseProcessQueue.QueueOnMainThread(TestNetwork);
	} // func

    private static string ConnectivityTestUrl
    {
        get { return UnityEngine.Debug.isDebugBuild ? @"http://status.dev.app.example/alive" : @"http://status.app.example/alive"; }
    } // prop

    private static System.Collections.IEnumerator LoopNetworkTest()
    {
        while(true)
        {
            // When testing is disabled the loop keeps waiting at the current delay but skips the
            // test.
            if (networkTestEnabled)
            {
                TestNetwork();
            }
            yield return new UnityEngine.WaitForSeconds(networkTestDelay);
        }
    } // func

    private static void TestNetwork()
    {
        bool reachabilityResult = CheckReachability(UnityEngine.Application.internetReachability);

        // The probe coroutine runs as far as its request and yields, so the flag checked below
        // holds the previous probe's result. For this reason the first pass after startup reports
        // the connectivity test as failed.
        GlobalDispatcher.SharedMonoBehavior.StartCoroutine(StartConnectivityTest());

        if (!reachabilityResult)
        {
            SetNetworkDisabled(@"Reachability test failed.");
        }
        else if (!connectivityTestPassed)
        {
            SetNetworkDisabled(@"Connectivity test failed.");
        }
        else
        {
            SetNetworkEnabled();
        }
    }

    private static bool CheckReachability(UnityEngine.NetworkReachability reachability)
    {
        bool reachabilityResult = false;

        switch (reachability)
        {
            case UnityEngine.NetworkReachability.ReachableViaCarrierDataNetwork:
            case UnityEngine.NetworkReachability.ReachableViaLocalAreaNetwork:
                reachabilityResult = true;
                break;
            case UnityEngine.NetworkReachability.NotReachable:
            default:
                reachabilityResult = false;
                break;
        }

        return reachabilityResult;
    }

    private static System.Collections.IEnumerator StartConnectivityTest()
    {
        var connectivityTest = new UnityEngine.WWW(ConnectivityTestUrl);
        yield return connectivityTest;

        // A request error and a body lacking OK both count as a failed probe.
        if (string.IsNullOrEmpty(connectivityTest.error) && connectivityTest.text.Contains(ConnectivityTestResponse)) {
            connectivityTestPassed = true;
        } else {
            connectivityTestPassed = false;
            UnityEngine.Debug.Log(string.Format("Connectivity result: '{0}'", connectivityTest.error));
        }
        connectivityTest.Dispose();
    } // func

    private static void SetNetworkEnabled()
    {
        if (!connectionAvailable)
        {
            UnityEngine.Debug.Log("Network connection online.");
            connectionAvailable = true;
            OnConnectionEstablished();
        }
        // While online, each pass sets the poll to the 10-second maximum.
        networkTestDelay = maxNetworkTestDelay;        
    } // func

    private static void SetNetworkDisabled(string reason = @"")
    {
        if (connectionAvailable)
        {
            UnityEngine.Debug.LogWarning(string.Format("Network connection offline: {0}", reason));
            connectionAvailable = false;
            OnConnectionLost();
            // Dropping from online resets the delay to 1 second, so the next check comes soon.
            networkTestDelay = minNetworkTestDelay;
        }
        else
        {
            // Staying offline backs off by one second per pass, 1, 2, 3 and so on, capped at 10.
            ++networkTestDelay;
            if (networkTestDelay > maxNetworkTestDelay)
            {
                networkTestDelay = maxNetworkTestDelay;
            }
        }
    }
} // class
