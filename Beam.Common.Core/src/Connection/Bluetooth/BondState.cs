/*
 * Pairing stages with fixed values 10, 11 and 12, ordered None to Bonded.
 */
namespace Beam.Common.Core.Connection.Bluetooth
{
    public enum BondState
    {
        None = 10,
        Bonding = 11,
        Bonded = 12
    }
}
