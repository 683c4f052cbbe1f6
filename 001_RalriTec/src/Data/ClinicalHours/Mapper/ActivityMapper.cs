/*
 * Extension methods that copy ActivityId, Name and Color between three activity shapes: the API
 * DTO, the cached Activity and ActivityEntity. Each list method projects every element through the
 * matching single-item method and returns a new List. An empty list gives an empty result.
 */
using RalriTec.Data.ClinicalHours.Api.Dto;
using RalriTec.Data.ClinicalHours.Cache;
using RalriTec.Data.ClinicalHours.Manager.Entity;

namespace RalriTec.Data.ClinicalHours.Mapper;

public static class ActivityMapper
{
    /// <summary>
    /// The list overload calls the single-DTO Map below for each item.
    /// </summary>
    public static IList<ActivityEntity> Map(this IList<ActivityDto> activitiesDtos)
    {
        return activitiesDtos.Select(dto => dto.Map()).ToList();
    }


    public static IList<ActivityEntity> ToEntities(this IList<Activity> activities)
    {
        return activities.Select(t => t.ToEntity()).ToList();
    }

    public static IList<Activity> ToCache(this IList<ActivityDto> activitiesDtos)
    {
        return activitiesDtos.Select(dto => dto.ToCache()).ToList();
    }

    public static ActivityEntity Map(this ActivityDto activityDto)
    {
        return new ActivityEntity
        {
            ActivityId = activityDto.ActivityId, Name = activityDto.Name, Color = activityDto.Color
        };
    }

    public static ActivityEntity ToEntity(this Activity activity)
    {
        return new ActivityEntity { ActivityId = activity.ActivityId, Name = activity.Name, Color = activity.Color };
    }

    public static Activity ToCache(this ActivityDto activityDto)
    {
        return new Activity
        {
            ActivityId = activityDto.ActivityId, Name = activityDto.Name, Color = activityDto.Color
        };
    }
}
