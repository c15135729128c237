/*
 * Wraps a Bluetooth device as an observable description that exposes its name, address and service
 * flags, refreshes itself on demand, and defines equality and ordering for lists. Equality and
 * hashing rest on the address alone, while ordering puts devices with Beam first and then sorts by
 * display name. After UpdateDevice reloads the underlying device, every property change is raised
 * at once so that bound views re-read all values.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Beam.Common.Core.Connection.Bluetooth;
using Beam.Common.Core.Helpers;

namespace Beam.Common.Core.Connection
{
    public class DeviceDescription : BaseNotifyingModel, IDeviceDescription, IComparable<IDeviceDescription>
    {
        public DeviceDescription (IBluetoothDevice device)
        {
            Device = device;
        }

        /// <summary>
        /// Falls back from the device name to its address and then to a resource default, treating
        /// whitespace-only values as missing; e.g. a blank name with address "AA" shows "AA".
        /// </summary>
        public string Name
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(Device.Name))
                {
                    return Device.Name;
                }

                if (!string.IsNullOrWhiteSpace(Device.Address))
                {
                    return Device.Address;
                }

                return Properties.Resources.DefaultNotNamedDeviceName;
            }
        }

        public string Address => Device.Address;

        public string RfcommServiceId => Device.RfcommServiceId;

        public IBluetoothDevice Device { get; }

        public bool HasTelephonyService => Device.HasTelephonyService;

        public bool HasBeam => Device.HasBeam;

        public async Task UpdateDevice(CancellationToken token)
        {
            // The device is refreshed before changes are raised; otherwise listeners would re-read
            // stale values.
            await Device.UpdateBluetoothDevice(token);

            RaiseAllPropertiesChanged();
        } 

        #region Equality members

        /// <summary>
        /// Equal addresses give equal hashes, as Equals compares the address only; devices without
        /// an address all share one hash.
        /// </summary>
        public override int GetHashCode()
        {
            // Microsoft recommends that the GetHashCode method should be based on fields that are marked readonly.
            return Device.Address?.GetHashCode() ?? 0;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            // An exact type match is required, so an instance of a derived type never equals a
            // DeviceDescription, even with the same address.
            if (obj.GetType() != GetType())
                return false;

            var other = (DeviceDescription)obj;
            // Two descriptions with null addresses compare equal, which matches both hashing to
            // zero.
            return string.Equals(Address, other.Address);
        } 

        #endregion 

        /// <summary>
        /// A null argument counts as smaller, so this instance sorts after it.
        /// </summary>
        public int CompareTo(IDeviceDescription other)
        {
            if (other == null)
                return 1;

            if (HasBeam && !other.HasBeam)
            {
                return -1;
            }
            if (!HasBeam && other.HasBeam)
            {
                return 1;
            }

            // Ordinal comparison is case-sensitive by code point, so "Zeta" sorts before "alpha"
            // because 'Z' is 90 and 'a' is 97.
            return String.Compare(Name, other.Name, StringComparison.Ordinal);
        }

        public override string ToString()
        {
            return $"Name = '{Name ?? "NULL"}', Address = '{Address ?? "NULL"}'";
        }
    }
}
