/*
 * Pairs one tag with one species class as a selectable list item and builds the question text
 * shown for it.
 */
using GARLEREX.HuntTag.Helpers;
using GARLEREX.HuntTag.Models;
using GARLEREX.HuntTag.Resources;

namespace GARLEREX.HuntTag.ViewModels
{
    public class SpeciesClassDetailViewModel : CustomerBaseViewModel
    {
        private Tag _tag;
        private SpeciesClass _speciesClass;
        private bool _isSelected;

        public Tag Tag => _tag;
        public SpeciesClass SpeciesClass => _speciesClass;

        /// <summary>
        /// Items start unselected.
        /// </summary>
        public SpeciesClassDetailViewModel(Tag tag, SpeciesClass speciesClass)
        {
            _tag = tag;
            _speciesClass = speciesClass;
            IsSelected = false;
        }

        public bool IsSelected
        {
            get => _isSelected; 
            set => SetProperty(ref _isSelected, value); }

        /// <summary>
        /// Empty when there is no tag; otherwise QuestionnaireSpeciesClassLabel is filled with the
        /// tag's species and the class name.
        /// </summary>
        public string SpeciesClassQuestion
        {
            get
            {
                if (_tag == null)
                {
                    return string.Empty;
                }

                return string.Format(AppResources.QuestionnaireSpeciesClassLabel, _tag.Species, _speciesClass.Name);
            }
        }
    }
}
