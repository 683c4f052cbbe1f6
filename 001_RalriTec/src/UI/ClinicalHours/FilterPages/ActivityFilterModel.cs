using RalriTec.Common.Data.Extensions;

namespace RalriTec.UI.ClinicalHours.FilterPages
{
    /// <summary>
    /// Is used as a container for filtering settings.
    /// </summary>
    public class ActivityFilterModel
    {
        /// <summary>
        /// The "All" name and id 0 stand for "no location filter". IsDefault compares LocationId
        /// against this id.
        /// </summary>
        public const string AllLocationName = "All";
        public const int AllLocationId = 0;
        private const bool IsMyQuickPassDefault = false;

        /// <summary>
        /// Empty constructor will return ActivityFilterModel with initial value for MyQuickPass = false, LocationId = 0, and empty CheckedActivitiesIds list.
        /// </summary>
        public ActivityFilterModel() // This should be used to define default filter
        {
            CheckedActivitiesIds = new List<int>();
        }

        /// <summary>
        /// Stores the given list itself, not a copy, so the caller and this model share it.
        /// </summary>
        public ActivityFilterModel(bool isMyQuickPass, int locationId, List<int> checkedActivitiesIds)
        {
            IsMyQuickPass = isMyQuickPass;
            LocationId = locationId;
            CheckedActivitiesIds = checkedActivitiesIds;
        }

        /// <summary>
        /// MyQuickPass can be "On" or "Off"
        /// </summary>
        public bool IsMyQuickPass
        {
            get;
            set;
        }

        /// <summary>
        /// LocationId for MyQuickPass
        /// </summary>
        public int LocationId
        {
            get;
            set;
        }

        /// <summary>
        /// Contains the list with checked Activities ids
        /// </summary>
        public List<int> CheckedActivitiesIds
        {
            get;
            set;
        }

        /// <summary>
        /// If all properties = initial value, then "isDefault" will be "true"
        /// </summary>
        public bool IsDefault // Indicates that all filter property values are in initial state
        {
            get
            {
                // MyQuickPass off, LocationId 0 and no checked ids give true. A single checked id
                // gives false.
                return IsMyQuickPass ==
                                     IsMyQuickPassDefault &&
                                     LocationId == AllLocationId &&
                                     CheckedActivitiesIds.IsEmpty();
            }
        }

        /// <summary>
        /// Clones ActivityFilterModel model. It returns a new instance of ActivityFilterModel
        /// </summary>
        public ActivityFilterModel Clone()
        {
            // new List<int>(CheckedActivitiesIds) - this ensures the copy of the list with values.
            // Passing CheckedActivitiesIds directly will just assign the reference of the existing list which doesn't "clone" it
            return new ActivityFilterModel(IsMyQuickPass, LocationId, new List<int>(CheckedActivitiesIds));
        }
    }
}
