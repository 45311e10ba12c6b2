using System.Collections.Generic;

namespace EPayments.WebAPI.Contracts
{
    /// <summary>
    /// ShowDevices and LocationInUse are nullable, so null means not reported.
    /// </summary>
    public class Location
    {
        public int LocationId { get; set; }

        public string Description { get; set; }

        public string Site { get; set; }

        /// <summary>
        /// Signals whether there are associated locations
        /// </summary>
        public bool? ShowDevices { get; set; }

        /// <summary>
        /// Signals whether the location is still available
        /// </summary>
        public bool? LocationInUse { get; set; }

        public List<Tenant> Tenants { get; set; }
    }

    public class LocationsResult
    {
        public List<Location> Locations { get; set; }
    }
}
