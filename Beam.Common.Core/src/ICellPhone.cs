/*
 * Exposes the phone's manufacturer as a read-only string.
 */
namespace Beam.Common.Core
{
    public interface ICellPhone
    {
        string Manufacturer { get; }
    }
}
