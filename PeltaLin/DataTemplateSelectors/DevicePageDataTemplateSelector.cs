/*
 * Picks a template per item: an item whose ZoneName equals the list page marker constant gets
 * DeviceListTemplate, and every other item gets DeviceDetailTemplate.
 */
using PeltaLin.Models;
using Xamarin.Forms;

namespace PeltaLin.DataTemplateSelectors
{
    public class DevicePageDataTemplateSelector : DataTemplateSelector
    {
        

        public DataTemplate DeviceListTemplate { get; set; }
        public DataTemplate DeviceDetailTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Every item must be a Device_Value with a non-null ZoneName, or the cast or the
            // Equals call throws.
            var deviceValue = (Device_Value)item;

            if (deviceValue.ZoneName.Equals(Constants.LIST_PAGE_MARKER))
                return DeviceListTemplate;
            return DeviceDetailTemplate;
        }
    }

}
