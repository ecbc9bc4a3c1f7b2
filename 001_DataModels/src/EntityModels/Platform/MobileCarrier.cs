namespace DataModels.EntityModels.Platform
{
	/// <summary>
	/// Mobile‑specific extension of Carrier.
	/// Represents mobile network operators (MNOs) that issue SIMs to customers.
	/// This is separate from data/connectivity carriers which handle FTTx/broadband.
	/// </summary>
	public class MobileCarrier : Carrier
	{
		/// <summary>
		/// SIMs issued by this carrier to customers.
		/// </summary>
		public virtual ICollection<Sim> Sims { get; set; } = new List<Sim>();
	}
}
