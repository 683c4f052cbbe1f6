/*
 * One main menu entry from the server: its id, caption and link.
 */
namespace RalriTec.Data.Menu.Api.Dto;

public class MainMenuItemDto
{
    public int MenuId { get; set; }
    public string Caption { get; set; }
    public string Url { get; set; }
}
