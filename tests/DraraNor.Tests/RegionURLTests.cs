/*
 * Checks that RegionURL turns each GeographicRegion into a host name and back unchanged, and that
 * an unknown host name gives AUTO.
 */
using System;
using DraraNor;
using Xunit;

public class RegionURLTests
{
	[Fact]
	public void RegionAndHostNameMapBothWays()
	{
		Assert.Equal("eu.connect.example", RegionURL.FromRegion(GeographicRegion.EUROPE));
		Assert.Equal(GeographicRegion.HONG_KONG, RegionURL.FromURL("hk.connect.example"));
		Assert.Equal(GeographicRegion.AUTO, RegionURL.FromURL("elsewhere.example"));
		foreach (GeographicRegion region in Enum.GetValues(typeof(GeographicRegion)))
			Assert.Equal(region, RegionURL.FromURL(RegionURL.FromRegion(region)));
	}
}
