using System.Collections.Generic;
using System.Linq;
using GARLEREX.HuntTag.Data;
using GARLEREX.HuntTag.Resources;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace GARLEREX.HuntTag.Models
{
    /// <summary>
    /// The account holder or one of the account holder's dependents, with everything that belongs
    /// to that person. It arrives as JSON from the customerdata call and is stored in SQLite.
    /// </summary>
    public class Customer : DataModelBase
    {
        [PrimaryKey]
        public int Id { get; set; }

        /// <summary>
        /// The account holder's id on a dependent; 0 on the account holder.
        /// </summary>
        [ForeignKey(typeof(Customer))]
        public int ParentId { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        /// <summary>
        /// Null on the account holder.
        /// </summary>
        [ManyToOne]
        public Customer ParentCustomer { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.CascadeRead | CascadeOperation.CascadeInsert)]
        public List<Customer> Dependents { get; set; } = new List<Customer>();

        [OneToMany(CascadeOperations = CascadeOperation.CascadeRead | CascadeOperation.CascadeInsert)]
        public List<Address> Addresses { get; set; } = new List<Address>();

        [OneToMany(CascadeOperations = CascadeOperation.CascadeRead | CascadeOperation.CascadeInsert)]
        public List<License> Licenses { get; set; } = new List<License>();

        [OneToMany(CascadeOperations = CascadeOperation.CascadeRead | CascadeOperation.CascadeInsert)]
        public List<Tag> Tags { get; set; } = new List<Tag>();

        /// <summary>
        /// Set when a download changed the stored data; not stored.
        /// </summary>
        [Ignore]
        public bool HasChanged { get; set; }

        /// <summary>
        /// The name with the account holder or dependent label, as on the customer cards.
        /// </summary>
        public string FullNameWithLabel =>
            string.Format(ParentId > 0 || ParentCustomer != null ? AppResources.DependentLabel : AppResources.ParentLabel, FullName());

        /// <summary>
        /// The first address; a dependent without one shares the account holder's.
        /// </summary>
        public string FullPrimaryAddress =>
            Addresses?.FirstOrDefault()?.FullAddress() ?? ParentCustomer?.FullPrimaryAddress ?? string.Empty;

        /// <summary>
        /// A customer can be used only when it exists and has an id; null is not valid.
        /// </summary>
        public static bool IsValid(Customer customer)
        {
            return customer != null && customer.Id > 0;
        }

        public string FullName()
        {
            return string.Join(" ", new[] { FirstName, LastName }.Where(n => !string.IsNullOrWhiteSpace(n)));
        }
    }
}
