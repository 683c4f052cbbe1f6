/*
 * Converts main menu data between API DTOs, Realm cache objects and UI entities by copying MenuId,
 * Caption and Url, and turns count DTOs into count entities.
 */
using RalriTec.Data.Menu.Api.Dto;
using RalriTec.Data.Menu.Cache;
using RalriTec.Data.Menu.Manager.Entity;

namespace RalriTec.Data.Menu.Mapper;

public static class MainMenuItemMapper
{
    /// <summary>
    /// The list overloads materialize with ToList so each mapping runs once; a null list makes
    /// Select throw.
    /// </summary>
    public static IList<MainMenuItemEntity> Map(this IList<MainMenuItemDto> menuItemDtos) =>
        menuItemDtos.Select(dto => dto.Map()).ToList();

    public static IList<MainMenuItemEntity> ToEntities(this IList<MainMenuItem> menuItems) =>
        menuItems.Select(item => item.ToEntity()).ToList();

    public static IList<MainMenuItem> ToCache(this IList<MainMenuItemDto> menuItemDtos) =>
        menuItemDtos.Select(dto => dto.ToCache()).ToList();

    /// <summary>
    /// Each count DTO becomes a new entity with the same MenuId and Count.
    /// </summary>
    public static IList<MainMenuItemCountEntity> Map(this IList<MainMenuItemCountDto> countDtos) =>
        countDtos.Select(dto => new MainMenuItemCountEntity { MenuId = dto.MenuId, Count = dto.Count }).ToList();

    public static MainMenuItemEntity Map(this MainMenuItemDto dto) =>
        new() { MenuId = dto.MenuId, Caption = dto.Caption, Url = dto.Url };

    public static MainMenuItemEntity ToEntity(this MainMenuItem menuItem) =>
        new() { MenuId = menuItem.MenuId, Caption = menuItem.Caption, Url = menuItem.Url };

    public static MainMenuItem ToCache(this MainMenuItemDto dto) =>
        new() { MenuId = dto.MenuId, Caption = dto.Caption, Url = dto.Url };
}
