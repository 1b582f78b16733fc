using System;

/*
 * Utility to convert between a known region url and the coresponding server geographic region enum value.
 */
namespace DraraNor {
	public class RegionURL {
		const string URL = "connect.example";
		/// <summary>
		/// Index order must match the GeographicRegion enum order; index 0 pairs with AUTO.
		/// </summary>
		static string[] REGION_PREFIX = new string[]{"", "us-east", "us-west", "eu", "au", "ap", "hk"};

		public static string FromRegion(GeographicRegion region) {
			if (region == GeographicRegion.AUTO)
				return URL;
			// Throws IndexOutOfRangeException if the enum value is past the prefix table.
			return REGION_PREFIX [(int)region] + ".connect.example";
		}

		public static GeographicRegion FromURL(string url) {
			string[] splitUrl = url.Split(new char[]{'.'});
			// Only the first label is compared, so "eu.connect.example" maps to the region at
			// index 3.
			int regionIndex = Array.IndexOf(REGION_PREFIX, splitUrl[0]);
			if (regionIndex < 0)
				return GeographicRegion.AUTO;
			return (GeographicRegion)Enum.GetValues(typeof(GeographicRegion)).GetValue(regionIndex);
		}
	}
}
