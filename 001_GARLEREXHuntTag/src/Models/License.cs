using System;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace GARLEREX.HuntTag.Models
{
    /// <summary>
    /// A hunting licence held by a customer.
    /// </summary>
    public class License
    {
        [PrimaryKey]
        public int Id { get; set; }

        [ForeignKey(typeof(Customer))]
        public int CustomerId { get; set; }

        [ManyToOne]
        public Customer Customer { get; set; }

        public string LicenseNumber { get; set; }

        public string LicenseDescription { get; set; }

        public DateTime EffectiveFromDate { get; set; }

        public DateTime EffectiveToDate { get; set; }

        public bool IsLicenseVoided { get; set; }

        /// <summary>
        /// True from the first to the last effective day, both included, by the app's date.
        /// </summary>
        public bool IsCurrent => App.CurrentDate.Date >= EffectiveFromDate.Date && App.CurrentDate.Date <= EffectiveToDate.Date;

        /// <summary>
        /// True after the last effective day, by the app's date.
        /// </summary>
        public bool IsExpired => App.CurrentDate.Date > EffectiveToDate.Date;
    }
}
