/*
 * Presents one customer, parent or dependent, with the shared address and an optional tag for
 * identification cards. The hunt text, permit number, GMU text and hunt-type flags are derived
 * once in the constructor, so later changes to the tag are not reflected.
 */
using GARLEREX.HuntTag.Models;

namespace GARLEREX.HuntTag.ViewModels
{
    public class CustomerIdentificationViewModel : CustomerBaseViewModel
    {
        Address _address;
        Customer _customer;
        Tag _currentTag;

        string _permitNumber;
        string _huntDescription;
        string _gmus;
        bool _isDrawHunt;
        bool _isOTC;

        public Customer Customer { get => _customer; }
        public Tag CurrentTag { get => _currentTag; }
        /// <summary>
        /// Without a tag (a customer card on the tags page) the hunt description, permit number
        /// and units stay empty.
        /// </summary>
        public CustomerIdentificationViewModel(Customer customer, Address address, Tag tag = null)
        {
            _customer = customer;
            _address = address;
            _currentTag = tag;

            HuntDescription = _currentTag?.GetHuntDescription();
            PermitNumber = _currentTag?.GetPermitHuntNumber();
            // IsOTC is true only for a tag that is not a draw hunt, and IsDrawHunt is read from
            // the just-set _isOTC as its opposite, so with no tag IsOTC is false and IsDrawHunt
            // true.
            IsOTC = tag != null && tag.IsDrawHunt == false;
            IsDrawHunt = _isOTC == false;
            GMUS = _currentTag?.FormatGMUS(_isOTC);
        }
        public void OnDisappearing()
        {
            IsBusy = false;
        }

        public bool IsParent { get => Customer.IsValid(_customer) && _customer.ParentCustomer == null; }
        /// <summary>
        /// Invalid customers report id 0; the base class compares this id when deciding whether to
        /// add a customer.
        /// </summary>
        public int CustomerId { get => !Customer.IsValid(_customer) ? 0 : _customer.Id; }
        public string FullName { get => _customer.FullName(); }
        public string FullAddress { get => _address.FullAddress(); }
        public string PermitNumber { get => _permitNumber; set => SetProperty(ref _permitNumber, value); }
        public string HuntDescription { get => _huntDescription; set => SetProperty(ref _huntDescription, value); }
        public string GMUS { get => _gmus; set => SetProperty(ref _gmus, value); }
        public bool IsDrawHunt { get => _isDrawHunt; set => SetProperty(ref _isDrawHunt, value); }
        public bool IsOTC { get => _isOTC; set => SetProperty(ref _isOTC, value); }
    }
}
