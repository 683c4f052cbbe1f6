/*
 * Realm copy of a main menu item, keyed by MenuId.
 */
using Realms;

namespace RalriTec.Data.Menu.Cache;

public class MainMenuItem : RealmObject
{
    [PrimaryKey]
    public int MenuId { get; set; }

    public string? Caption { get; set; }

    public string? Url { get; set; }
}
