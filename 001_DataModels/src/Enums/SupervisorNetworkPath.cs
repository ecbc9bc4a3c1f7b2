namespace DataModels.Enums
{
	/// <summary>
	/// Local network path the phone system uses to leave this deployment.
	/// Reported by the platform provisioner so operators can see that a
	/// branch has fallen back to LTE-B (or whatever) before the failover
	/// becomes a customer-facing outage.
	/// </summary>
	public enum SupervisorNetworkPath
	{
		/// <summary>No path declared yet (default).</summary>
		Unknown = 0,
		/// <summary>
		/// Ethernet and WiFi take their wire form from ToWireString.
		/// </summary>
		Ethernet = 1,
		WiFi = 2,
		/// <summary>Primary cellular (e.g. UK Three Mobile).</summary>
		LteA = 3,
		/// <summary>Secondary cellular (e.g. UK Vodafone).</summary>
		LteB = 4,
	}

	/// <summary>
	/// Wire codes are lowercase and exact; TryFromWireString does no trimming or case folding, so
	/// "LTE-A" or " wifi" is rejected.
	/// </summary>
	public static class SupervisorNetworkPathExtensions
	{
		/// <summary>
		/// Unknown and any undeclared value both serialise as "unknown".
		/// </summary>
		public static string ToWireString(this SupervisorNetworkPath path) => path switch
		{
			SupervisorNetworkPath.Ethernet => "ethernet",
			SupervisorNetworkPath.WiFi => "wifi",
			SupervisorNetworkPath.LteA => "lte-a",
			SupervisorNetworkPath.LteB => "lte-b",
			_ => "unknown",
		};

		/// <summary>
		/// "unknown" does not parse back, so a round trip of Unknown returns false.
		/// </summary>
		public static bool TryFromWireString(string? value, out SupervisorNetworkPath path)
		{
			switch (value)
			{
				case "ethernet": path = SupervisorNetworkPath.Ethernet; return true;
				case "wifi": path = SupervisorNetworkPath.WiFi; return true;
				case "lte-a": path = SupervisorNetworkPath.LteA; return true;
				case "lte-b": path = SupervisorNetworkPath.LteB; return true;
				// On failure the out value is Ethernet, not Unknown, so callers must check the
				// return value before using path.
				default: path = SupervisorNetworkPath.Ethernet; return false;
			}
		}
	}
}
