/*
 * Concrete drag-and-drop model that adds nothing to the base behavior.
 */
namespace UI.Components.Models
{
    public class BasicEventModel : BaseDragNDropModel
    {

    }
}
