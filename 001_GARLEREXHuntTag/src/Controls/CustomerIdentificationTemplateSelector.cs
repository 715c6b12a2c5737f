/*
 * Picks DependentTemplate for items whose IsParent is false and ParentTemplate for every other
 * item.
 */
namespace GARLEREX.HuntTag.Controls
{
    using GARLEREX.HuntTag.ViewModels;
    using Xamarin.Forms;

    public class CustomerIdentificationTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ParentTemplate { get; set; }

        public DataTemplate DependentTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // The cast requires each item to be a CustomerIdentificationViewModel, so any other
            // type throws InvalidCastException.
            if (((CustomerIdentificationViewModel)item).IsParent == false)
            {
                return this.DependentTemplate;
            }

            return this.ParentTemplate;
        }
    }
}
