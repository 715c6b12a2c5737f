/*
 * Pairs one tag with one subspecies as a selectable list item and builds the question text shown
 * for it.
 */
using GARLEREX.HuntTag.Helpers;
using GARLEREX.HuntTag.Models;
using GARLEREX.HuntTag.Resources;

namespace GARLEREX.HuntTag.ViewModels
{
    public class SubSpeciesDetailsViewModel : CustomerBaseViewModel
    {
        private Tag _tag;
        private SubSpecies _subSpecies;
        private bool _isSelected;

        public Tag Tag => _tag;
        public SubSpecies SubSpecies => _subSpecies;

        /// <summary>
        /// Items start unselected.
        /// </summary>
        public SubSpeciesDetailsViewModel(Tag tag, SubSpecies subSpecies)
        {
            _tag = tag;
            _subSpecies = subSpecies;
            IsSelected = false;
        }

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        /// <summary>
        /// Empty when there is no tag; otherwise QuestionnaireSubSpeciesLabel is filled with the
        /// tag's species and the subspecies name.
        /// </summary>
        public string SubSpeciesQuestion
        {
            get
            {
                if (_tag == null)
                {
                    return string.Empty;
                }

                return string.Format(AppResources.QuestionnaireSubSpeciesLabel, _tag.Species, _subSpecies.Name);
            }
        }
    }
}
