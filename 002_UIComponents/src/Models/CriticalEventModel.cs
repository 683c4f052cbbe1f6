/*
 * Concrete drag-and-drop model with no members beyond its base class.
 */
namespace UI.Components.Models
{
    public class CriticalEventModel : BaseDragNDropModel
    {
    }
}
