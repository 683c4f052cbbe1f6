/*
 * Count reported by the server for one menu entry, keyed by MenuId.
 */
namespace RalriTec.Data.Menu.Api.Dto;

public class MainMenuItemCountDto
{
    public int MenuId { get; set; }
    public int Count { get; set; }
}
