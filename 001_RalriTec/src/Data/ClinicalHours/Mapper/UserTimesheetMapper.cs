/*
 * Converts timesheet entries, including their nested short violation records, between API DTOs,
 * manager entities and cached records. Unlike the other mappers, it also maps an entity back to a
 * DTO. Each public timesheet method copies the scalar fields and hands every violation to a
 * private per-item overload, chosen by parameter type. The cache side stores times as
 * DateTimeOffset and violation status as an int.
 */
using RalriTec.Data.ClinicalHours.Api.Dto;
using RalriTec.Data.ClinicalHours.Manager.Entity;
using ClinicalHoursCache = RalriTec.Data.ClinicalHours.Cache;
namespace RalriTec.Data.ClinicalHours.Mapper;

public static class UserTimesheetMapper
{
    public static IList<UserTimesheetEntity> Map(this IList<UserTimesheetDto> userTimesheetsDtos) =>
        userTimesheetsDtos.Select(dto => dto.Map()).ToList();

    public static IList<UserTimesheetEntity> ToEntities(this IList<ClinicalHoursCache.UserTimesheet> userTimesheets) =>
        userTimesheets.Select(t => t.ToEntity()).ToList();

    public static IList<ClinicalHoursCache.UserTimesheet> ToCache(this IList<UserTimesheetDto> userTimesheetsDtos) =>
        userTimesheetsDtos.Select(dto => dto.ToCache()).ToList();
    
    /// <summary>
    /// A null Violations stays null because ?. skips both Select and ToArray; an empty array gives
    /// a new empty array.
    /// </summary>
    public static UserTimesheetEntity Map(this UserTimesheetDto userTimesheetDto ) =>
        new()
        {
            UserTimesheetId = userTimesheetDto.UserTimesheetId,
            ActivityId = userTimesheetDto.ActivityId,
            RotationId = userTimesheetDto.RotationId,
            StartDateTime = userTimesheetDto.StartDateTime,
            EndDateTime = userTimesheetDto.EndDateTime,
            IsMyQuickPass = userTimesheetDto.IsMyQuickPass,
            LocationId = userTimesheetDto.LocationId,
            Violations = userTimesheetDto.Violations?.Select(v => v.Map()).ToArray()
        };

    /// <summary>
    /// Field for field the reverse of the Map above; v.Map() here resolves to the private
    /// entity-to-DTO overload because v is a ViolationShortEntity.
    /// </summary>
    public static UserTimesheetDto Map(this UserTimesheetEntity userTimesheetEntity ) =>
        new()
        {
            UserTimesheetId = userTimesheetEntity.UserTimesheetId,
            ActivityId = userTimesheetEntity.ActivityId,
            RotationId = userTimesheetEntity.RotationId,
            StartDateTime = userTimesheetEntity.StartDateTime,
            EndDateTime = userTimesheetEntity.EndDateTime,
            IsMyQuickPass = userTimesheetEntity.IsMyQuickPass,
            LocationId = userTimesheetEntity.LocationId,
            Violations = userTimesheetEntity.Violations?.Select(v => v.Map()).ToArray()
        };

    /// <summary>
    /// Reading .DateTime drops the stored offset and returns an Unspecified-kind value holding the
    /// cached clock time; for example, 17:30 at -05:00 becomes 17:30.
    /// </summary>
    public static UserTimesheetEntity ToEntity(this ClinicalHoursCache.UserTimesheet userTimesheet) =>
        new()
        {
            UserTimesheetId = userTimesheet.UserTimesheetId,
            ActivityId = userTimesheet.ActivityId,
            RotationId = userTimesheet.RotationId,
            StartDateTime = userTimesheet.StartDateTime.DateTime,
            EndDateTime = userTimesheet.EndDateTime.DateTime,
            IsMyQuickPass = userTimesheet.IsMyQuickPass,
            LocationId = userTimesheet.LocationId,
            Violations = userTimesheet.Violations?.Select(v => v.ToEntity()).ToArray()
        };
    
    /// <summary>
    /// Times take their offset from the DateTime's Kind: Utc values get zero, while Local and
    /// Unspecified ones get the local zone's offset, so an Unspecified 09:00 on a +01:00 host is
    /// stored as 09:00+01:00.
    /// </summary>
    public static ClinicalHoursCache.UserTimesheet ToCache(this UserTimesheetDto userTimesheetDto ) =>
        new()
        {
            UserTimesheetId = userTimesheetDto.UserTimesheetId,
            ActivityId = userTimesheetDto.ActivityId,
            RotationId = userTimesheetDto.RotationId,
            StartDateTime = new DateTimeOffset(userTimesheetDto.StartDateTime),
            EndDateTime = new DateTimeOffset(userTimesheetDto.EndDateTime),
            IsMyQuickPass = userTimesheetDto.IsMyQuickPass,
            LocationId = userTimesheetDto.LocationId,
            Violations = userTimesheetDto.Violations?.Select(v => v.ToCache()).ToArray()
        };
    
    private static ViolationShortEntity Map(this ViolationShortDto violationShortDto) =>
        new()
        {
            ViolationId = violationShortDto.ViolationId,
            Name = violationShortDto.Name,
            Description = violationShortDto.Description,
            ViolationStatus = violationShortDto.ViolationStatus
        };
    
    private static ViolationShortDto Map(this ViolationShortEntity violationShortEntity) =>
        new()
        {
            ViolationId = violationShortEntity.ViolationId,
            Name = violationShortEntity.Name,
            Description = violationShortEntity.Description,
            ViolationStatus = violationShortEntity.ViolationStatus
        };
    
    /// <summary>
    /// The int cast back to ViolationStatus is not range-checked, so a stored number with no named
    /// member still becomes an enum value.
    /// </summary>
    private static ViolationShortEntity ToEntity(this ClinicalHoursCache.ViolationShort violationShort) =>
        new()
        {
            ViolationId = violationShort.ViolationId,
            Name = violationShort.Name,
            Description = violationShort.Description,
            ViolationStatus = (ViolationStatus)violationShort.ViolationStatus,
        };
    
    /// <summary>
    /// Stores the enum's underlying number, which ToEntity casts back; renumbering the enum would
    /// change how existing cached entries are read.
    /// </summary>
    private static ClinicalHoursCache.ViolationShort ToCache(this ViolationShortDto violationShortDto) =>
        new()
        {
            ViolationId = violationShortDto.ViolationId,
            Name = violationShortDto.Name,
            Description = violationShortDto.Description,
            ViolationStatus = (int)violationShortDto.ViolationStatus,
        };
}
