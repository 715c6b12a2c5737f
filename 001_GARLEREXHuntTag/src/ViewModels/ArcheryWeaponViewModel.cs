/*
 * Wraps one Tag together with one OTCArcheryWeaponCode as a selectable list item; both are fixed
 * at construction, and only IsSelected changes afterward, starting false and raising
 * PropertyChanged through the base SetProperty.
 */
using GARLEREX.HuntTag.Models;

namespace GARLEREX.HuntTag.ViewModels
{
    public class ArcheryWeaponViewModel : CustomerBaseViewModel
    {
        Tag _tag;
        OTCArcheryWeaponCode _otcArcheryWeaponCode;
        bool _isSelected;

        public Tag Tag { get => _tag; }
        public OTCArcheryWeaponCode OTCArcheryWeaponCode { get => _otcArcheryWeaponCode; }
        public ArcheryWeaponViewModel(Tag tag, OTCArcheryWeaponCode otcArcheryWeaponCode)
        {
            _tag = tag;
            _otcArcheryWeaponCode = otcArcheryWeaponCode;
            IsSelected = false;
        }
        public bool IsSelected { get => _isSelected; set => SetProperty(ref _isSelected, value); }
    }
}
