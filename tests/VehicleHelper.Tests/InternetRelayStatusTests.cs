/*
 * Checks that InternetRelayStatus.Clone gives the copy its own arrays and its own Upstream object,
 * while both Peers arrays point at the same peer objects.
 */
namespace VehicleHelper.Tests;

public class InternetRelayStatusTests
{
    [Fact]
    public void CloneCopiesArraysAndUpstreamButSharesPeers()
    {
        InternetRelayStatus status = new()
        {
            ProxyEndpoints = ["a:1"],
            RoutePath = ["n1"],
            ProviderTargets = ["t:1"],
            Peers = [new InternetRelayPeerInfo { NodeId = "peer" }],
            Upstream = new InternetRelayUpstreamInfo { NodeId = "up" }
        };

        InternetRelayStatus clone = status.Clone();

        Assert.NotSame(status.ProxyEndpoints, clone.ProxyEndpoints);
        Assert.NotSame(status.RoutePath, clone.RoutePath);
        Assert.NotSame(status.Peers, clone.Peers);
        Assert.Same(status.Peers[0], clone.Peers[0]);
        Assert.NotSame(status.Upstream, clone.Upstream);
        Assert.Equal(["a:1"], clone.ProxyEndpoints);
        Assert.Equal(["n1"], clone.RoutePath);
        Assert.Equal("up", clone.Upstream!.NodeId);

        // Writing into the cloned array leaves the source untouched, which shows ProviderTargets
        // is copied as well, though no NotSame check covers it.
        clone.ProviderTargets[0] = "t:2";
        Assert.Equal(["t:1"], status.ProviderTargets);
    }
}
