/*
 * Chooses the list template for each Conductor item by whether it has a service code.
 */
using CymeTec.Models;

namespace CymeTec.Controls
{
    public class LDTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ConTareasTemplate { get; set; }
        public DataTemplate SinTareasTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var conductor = (Conductor)item;

            // An empty COD_SERVICIO ("") selects SinTareasTemplate. Any non-empty code, such as
            // "A1", selects ConTareasTemplate.
            if (conductor.COD_SERVICIO.Length > 0)
                return ConTareasTemplate;
            else
                return SinTareasTemplate;
        }
    }
}
