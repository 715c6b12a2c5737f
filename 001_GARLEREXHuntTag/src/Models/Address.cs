/*
 * Holds one customer's postal address as a SQLite row, linked to its Customer through CustomerId,
 * and joins the address parts that are not blank into one display line.
 */
using System.Linq;
using GARLEREX.HuntTag.Data;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace GARLEREX.HuntTag.Models
{
    /// <summary>
    /// A customer's postal address.
    /// </summary>
    public class Address : DataModelBase
    {
        [PrimaryKey]
        public int Id { get; set; }

        [ForeignKey(typeof(Customer))]
        public int CustomerId { get; set; }

        [ManyToOne]
        public Customer Customer { get; set; }

        public string Street1 { get; set; }

        public string City { get; set; }

        public string StateName { get; set; }

        public string StateCode { get; set; }

        public string ZipCode { get; set; }

        /// <summary>
        /// One line, e.g. "12 Main St, Phoenix, AZ 85001"; missing parts are left out.
        /// </summary>
        public string FullAddress()
        {
            // With StateCode "AZ" and a blank ZipCode this gives "AZ"; with both blank it gives
            // "", which the next line then drops, so no stray ", " appears.
            var stateAndZip = string.Join(" ", new[] { StateCode, ZipCode }.Where(p => !string.IsNullOrWhiteSpace(p)));
            return string.Join(", ", new[] { Street1, City, stateAndZip }.Where(p => !string.IsNullOrWhiteSpace(p)));
        }
    }
}
