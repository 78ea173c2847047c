/*
 * Holds the relay's plain data: the full settings, a narrower update payload, and a status
 * snapshot that nests peer and upstream records. Only the status and upstream types have
 * behaviour. Their Clone methods let a caller take a copy of a status whose arrays and upstream
 * record are separate from the source object. String and array properties start as empty values
 * rather than null.
 */
namespace VehicleHelper;
using System;
using System.Linq;

/// <summary>
/// Relay configuration. Ports and the hop limit default to zero, and UseForInternet defaults to
/// true.
/// </summary>
public class InternetRelaySettings
{
    public bool Enabled { get; set; }
    public int ProxyPort { get; set; }
    public int DiscoveryPort { get; set; }
    public int MaximumHops { get; set; }
    public string[] ProviderTargets { get; set; } = Array.Empty<string>();
    public bool UseForInternet { get; set; } = true;
    public string ManualPeer { get; set; } = "";
    public string UpstreamUsername { get; set; } = "";
    public string UpstreamPassword { get; set; } = "";
    public string ProxyUsername { get; set; } = "";
    public string ProxyPassword { get; set; } = "";
    public bool ProxyAuthenticationRequired { get; set; }
}

/// <summary>
/// Carries only some of the settings fields. Ports, MaximumHops and ProxyAuthenticationRequired do
/// not appear here, so an object of this type can't express them.
/// </summary>
public class InternetRelaySettingsUpdate
{
    public bool Enabled { get; set; }
    public string[] ProviderTargets { get; set; } = Array.Empty<string>();
    public bool UseForInternet { get; set; } = true;
    public string ManualPeer { get; set; } = "";
    public string UpstreamUsername { get; set; } = "";
    public string UpstreamPassword { get; set; } = "";
    public string ProxyUsername { get; set; } = "";
    public string ProxyPassword { get; set; } = "";
}

/// <summary>
/// Mode starts as "starting" and every timestamp starts as DateTime.MinValue. A status that has
/// never been filled in can be told apart from one that has.
/// </summary>
public class InternetRelayStatus
{
    public string Mode { get; set; } = "starting";
    public bool Enabled { get; set; }
    public bool Ready { get; set; }
    public bool DirectInternet { get; set; }
    public string NodeId { get; set; } = "";
    public int ProxyPort { get; set; }
    public int DiscoveryPort { get; set; }
    public int MaximumHops { get; set; }
    public int HopCount { get; set; }
    public int LatencyMs { get; set; }
    public string ProbeTarget { get; set; } = "";
    public string[] ProxyEndpoints { get; set; } = Array.Empty<string>();
    public string[] RoutePath { get; set; } = Array.Empty<string>();
    public InternetRelayPeerInfo[] Peers { get; set; } = Array.Empty<InternetRelayPeerInfo>();
    public InternetRelayUpstreamInfo? Upstream { get; set; }
    public int CandidateCount { get; set; }
    public string[] ProviderTargets { get; set; } = Array.Empty<string>();
    public int ProviderTargetConnections { get; set; }
    public int ActiveProxyConnections { get; set; }
    public long TotalProxyConnections { get; set; }
    public int BackhaulSlots { get; set; }
    public string LastProxyTarget { get; set; } = "";
    public string LastError { get; set; } = "";
    public string DiscoveryError { get; set; } = "";
    public string LastProxyError { get; set; } = "";
    public string LastForwardProxyError { get; set; } = "";
    public bool ProxyAuthenticationRequired { get; set; }
    public DateTime LastProbeUtc { get; set; } = DateTime.MinValue;
    public DateTime LastBroadcastUtc { get; set; } = DateTime.MinValue;
    public DateTime LastAnnouncementUtc { get; set; } = DateTime.MinValue;
    public DateTime LastProxyUtc { get; set; } = DateTime.MinValue;

    /// <summary>
    /// Makes a copy that can change without altering this object. MemberwiseClone copies the value
    /// fields, then each array and the upstream record get new instances.
    /// </summary>
    public InternetRelayStatus Clone()
    {
        InternetRelayStatus clone = (InternetRelayStatus)MemberwiseClone();
        clone.ProxyEndpoints = ProxyEndpoints.ToArray();
        clone.RoutePath = RoutePath.ToArray();
        clone.ProviderTargets = ProviderTargets.ToArray();
        // Only the array is new, because ToArray copies references. Both snapshots still share the
        // same InternetRelayPeerInfo objects, so a change to a peer shows in both.
        clone.Peers = Peers.ToArray();
        // When Upstream is null, the clone's Upstream is also null.
        clone.Upstream = Upstream?.Clone();
        return clone;
    }
}

public class InternetRelayUpstreamInfo
{
    public string NodeId { get; set; } = "";
    public string Address { get; set; } = "";
    public int Port { get; set; }
    public string Transport { get; set; } = "direct";
    public int AdvertisedHopCount { get; set; }
    public int AdvertisedLatencyMs { get; set; }
    /// <summary>
    /// A shallow copy is enough here, because every field is a string or an int.
    /// </summary>
    public InternetRelayUpstreamInfo Clone()
    {
        return (InternetRelayUpstreamInfo)MemberwiseClone();
    }
}

/// <summary>
/// One peer entry in a status snapshot. This type has no Clone method, so a copied status shares
/// these objects with the original.
/// </summary>
public class InternetRelayPeerInfo
{
    public string NodeId { get; set; } = "";
    public string Address { get; set; } = "";
    public int Port { get; set; }
    public int HopCount { get; set; }
    public int LatencyMs { get; set; }
    public string[] RoutePath { get; set; } = Array.Empty<string>();
    public string Transport { get; set; } = "direct";
    public int AgeSeconds { get; set; }
    public bool Usable { get; set; }
    public bool Selected { get; set; }
}
