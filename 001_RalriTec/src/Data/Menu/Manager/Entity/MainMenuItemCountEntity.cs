/*
 * Counter value shown for the menu item with this MenuId.
 */
namespace RalriTec.Data.Menu.Manager.Entity;

public class MainMenuItemCountEntity
{
    public int MenuId { get; set; }
    public int Count { get; set; }
}
