/*
 * Lists service kinds with explicit numbers grouped by hundreds (1–9, 100–102, 200–201, 300–301,
 * 400), leaving gaps between the groups.
 */
namespace DataModels.Enums
{
    public enum ServiceType
    {
        Extension = 1,
        SingleLine = 2,
        PstnNumber = 3,
        HardwarePhone = 9,
        FttxCircuit = 100,
        EthernetCircuit = 101,
        AdslCircuit = 102,
        Sim = 200,
        SimData = 201,
        RecurringItem = 300,
        MeteredService = 301,
        NetworkApplianceLicence = 400
    }
}
