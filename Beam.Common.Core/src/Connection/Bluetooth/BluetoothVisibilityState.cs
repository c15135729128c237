namespace Beam.Common.Core.Connection.Bluetooth
{
    /// <summary>
    /// Order runs from least to most visible, so comparisons on the numeric value follow that
    /// ranking (Unknown excepted); reordering members changes both.
    /// </summary>
    public enum BluetoothVisibilityState
    {
        None, //Bluetooth is disabled
        Connectable, //Remote devices cannot discover the device however bonded devices can connect
        ConnectableDiscoverable, //Discovery and connection mode: all remote devices can discover this device and connect to it
        Unknown //Any other scan mode; appended, so it stands outside the ranking
    }
}
