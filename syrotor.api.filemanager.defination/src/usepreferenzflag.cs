/*
 * Combinable bit flags, each named value a distinct power of two.
 */
using System;

namespace syrotor.api.filemanager.defination
{
    [Flags]
    public enum UsePreferenzFlag
    {
        None = 0,
        IgnoreVehicleRef = 1,
        IgnoreAssistantRef = 2,
        IgnoreAddressRef = 4,
        IgnoreTrailerRef = 8,
        /// <summary>
        /// Flags combine with bitwise OR, e.g. IgnoreVehicleRef | VehicleID gives 1 + 16 = 17.
        /// </summary>
        VehicleID = 16,
        VehicleVIN = 32,
        AssistantID = 64,
        AssistantDriverCard = 128,
        AddressID = 256,
        TrailerID = 512,
    }
}
