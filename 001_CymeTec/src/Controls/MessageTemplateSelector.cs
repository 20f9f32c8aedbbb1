/*
 * Chooses EnviadoTemplate or RecibidoTemplate for each Message item by its DIRECCION value.
 */
using CymeTec.Models;

namespace CymeTec.Controls
{
    public class MessageTemplateSelector : DataTemplateSelector
    {
        public DataTemplate EnviadoTemplate { get; set; }
        public DataTemplate RecibidoTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var message = (Message)item;

            // The comparison is exact and case-sensitive. "e", null or any other value falls
            // through to RecibidoTemplate.
            if (message.DIRECCION == "E") 
                return EnviadoTemplate;
            else 
                return RecibidoTemplate;
        }
    }
}
