namespace DataModels.EntityModels.Platform
{
    /// <summary>
    /// Business connectivity‑specific extension of Carrier.
    /// Holds FTTx product metadata and related settings.
    /// </summary>
    public class ConnectivityCarrier : Carrier
    {
        /// <summary>
        /// FTTx products exposed by this connectivity carrier.
        /// </summary>
        public virtual ICollection<ConnectivityCarrierFttxProduct> FttxProducts { get; set; } = new List<ConnectivityCarrierFttxProduct>();

        /// <summary>
        /// Carrier-delivered NNI interfaces (Layer 2 hand-off circuits) available for association with NNI pools.
        /// </summary>
        public virtual ICollection<CarrierNniInterface> NniInterfaces { get; set; } = new List<CarrierNniInterface>();
    }
}
