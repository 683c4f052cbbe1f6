/*
 * Supplies a page view model that shows a fixed, nested list of work-hour rule results and closes
 * with a false result. The data nests from rotation blocks, to the rotations in each block, to the
 * rule groups of each rotation, and down to single violation descriptions. Rotations and rule
 * groups inherit an observable IsExpanded flag so a view can open or collapse them, while blocks
 * and single violations hold only text. The list is built inline in code and is never loaded or
 * filtered from the navigation argument.
 */
using RalriTec.Common.UI.Abstract;
using RalriTec.Common.UI.Extensions;
using RalriTec.Data.ClinicalHours.Api.Dto;
using System.Windows.Input;
using ZXing;

namespace RalriTec.UI.ClinicalHours.Violations;

/// <summary>
/// The generic arguments fix the navigation input to ViolationListNavigationArgs and the value
/// handed back through SetResult to a bool.
/// </summary>
public class ViolationsListPageViewModel : BaseViewModelWithResult<ViolationListNavigationArgs, bool>
{
    /// <summary>
    /// The parameter is not read, so the page's content does not depend on what the caller passes.
    /// </summary>
    public override void Prepare(ViolationListNavigationArgs parameter)
    {

    }

    /// <summary>
    /// The property is expression-bodied, so every read creates a new Command instance rather than
    /// reusing one.
    /// </summary>
    public ICommand CloseCommand => new Command(() =>
    {
        // Closing always reports false, and no path in this class reports true.
        SetResult(false);
    });

    /// <summary>
    /// Each read of this expression-bodied property builds a fresh two-block array with new item
    /// objects, so an IsExpanded value set on one read's items is not carried into the items a
    /// later read returns.
    /// </summary>
    public RotationBlockViolationsItemViewModel[] RotationBlockViolations => new[]
    {
        new RotationBlockViolationsItemViewModel
        {
            DateRange = "Jul 1, 2022–Jul 31, 2022",
            RotationViolationsItems = new []
            {
                new RotationViolationsItemViewModel
                {
                    Name = "Inpatient/Floors",
                    DateRange = "Jul 22, 2022–Aug 12, 2022",
                    ViolationsGroups = new []
                    {
                        new ViolationsGroupItemViewModel
                        {
                            // This compliant group sets no Violations, so its array stays null
                            // rather than empty, and any consumer iterating it must allow for
                            // null.
                            Name = "1-in-7 Free-Day",
                            ViolationStatus = ViolationStatus.Compliant
                        },
                        new ViolationsGroupItemViewModel
                        {
                            Name = "Minimum Time Off",
                            ViolationStatus = ViolationStatus.Potential,
                            Violations = new []
                            {
                                new ViolationItemViewModel
                                {
                                    // Descriptions are display-ready sentences with dates, hours
                                    // and activities already written into the text, so nothing
                                    // here parses or formats them.
                                    Description = "Recorded 31 hours of work between Jul 24, 2022 at 6:00 am and Jul 26, 2022 at 1:00 pm in the following activities: Night Float, Conferences."
                                },
                                new ViolationItemViewModel
                                {
                                    Description = "Recorded 31 hours of work between Jul 28, 2022 at 6:00 am and Aug 1, 2022 at 1:00 pm in the following activity: Moonlighting."
                                },
                            }
                        },
                        new ViolationsGroupItemViewModel
                        {
                            Name = "Maximum Work Period",
                            ViolationStatus = ViolationStatus.NonCompliant,
                            Violations = new []
                            {
                                new ViolationItemViewModel
                                {
                                    Description = "Recorded 31 hours of work between Jul 24, 2022 at 6:00 am and Jul 26, 2022 at 1:00 pm in the following activities: Night Float, Conferences."
                                },
                                new ViolationItemViewModel
                                {
                                    Description = "Recorded 31 hours of work between Jul 28, 2022 at 6:00 am and Aug 1, 2022 at 1:00 pm in the following activity: Moonlighting."
                                },
                            }
                        },
                        new ViolationsGroupItemViewModel
                        {
                            Name = "Call Frequency",
                            ViolationStatus = ViolationStatus.NonCompliant,
                            Violations = new []
                            {
                                new ViolationItemViewModel
                                {
                                    Description = "Recorded 31 hours of work between Jul 24, 2022 at 6:00 am and Jul 26, 2022 at 1:00 pm in the following activities: Night Float, Conferences."
                                },
                            }
                        }
                    }
                }
            }
        },
        new RotationBlockViolationsItemViewModel
        {
            DateRange = "Aug 1, 2022–Aug 31, 2022",
            RotationViolationsItems = new []
            {
                new RotationViolationsItemViewModel
                {
                    Name = "Neurology",
                    DateRange = "Jul 25, 2022–Aug 5, 2022",
                    ViolationsGroups = new []
                    {
                        new ViolationsGroupItemViewModel
                        {
                            Name = "1-in-7 Free-Day",
                            ViolationStatus = ViolationStatus.NonCompliant,
                            Violations = new []
                            {
                                new ViolationItemViewModel
                                {
                                    Description = "Recorded 31 hours of work between Jul 28, 2022 at 6:00 am and Aug 1, 2022 at 1:00 pm in the following activity: Moonlighting."
                                },
                            }
                        },
                        new ViolationsGroupItemViewModel
                        {
                            Name = "Minimum Time Off",
                            ViolationStatus = ViolationStatus.NonCompliant,
                            Violations = new []
                            {
                                new ViolationItemViewModel
                                {
                                    Description = "Recorded 31 hours of work between Jul 24, 2022 at 6:00 am and Jul 26, 2022 at 1:00 pm in the following activities: Night Float, Conferences."
                                },
                                new ViolationItemViewModel
                                {
                                    Description = "Recorded 31 hours of work between Jul 28, 2022 at 6:00 am and Aug 1, 2022 at 1:00 pm in the following activity: Moonlighting."
                                },
                            }
                        },
                        new ViolationsGroupItemViewModel
                        {
                            Name = "Maximum Work Period",
                            ViolationStatus = ViolationStatus.NonCompliant,
                            Violations = new []
                            {
                                new ViolationItemViewModel
                                {
                                    Description = "Recorded 31 hours of work between Jul 28, 2022 at 6:00 am and Aug 1, 2022 at 1:00 pm in the following activity: Moonlighting."
                                },
                            }
                        },
                        new ViolationsGroupItemViewModel
                        {
                            Name = "Call Frequency",
                            ViolationStatus = ViolationStatus.NonCompliant,
                            Violations = new []
                            {
                                new ViolationItemViewModel
                                {
                                    Description = "Recorded 31 hours of work between Jul 24, 2022 at 6:00 am and Jul 26, 2022 at 1:00 pm in the following activities: Night Float, Conferences."
                                },
                                new ViolationItemViewModel
                                {
                                    Description = "Recorded 31 hours of work between Jul 28, 2022 at 6:00 am and Aug 1, 2022 at 1:00 pm in the following activity: Moonlighting."
                                },
                            }
                        },
                    }
                }
            }
        }
    };
}

/// <summary>
/// Top level of the hierarchy, holding a preformatted date label and its rotations, and it raises
/// no change notifications.
/// </summary>
public class RotationBlockViolationsItemViewModel
{
    public string DateRange { get; set; }
    /// <summary>
    /// In the built data, each block holds exactly one rotation.
    /// </summary>
    public RotationViolationsItemViewModel[] RotationViolationsItems { get; set; }
}

/// <summary>
/// Second level of the hierarchy, which can be expanded through the inherited IsExpanded flag and
/// holds the rule groups for one rotation.
/// </summary>
public class RotationViolationsItemViewModel : BaseExpandableItem
{
    public string Name { get; set; }
    public string DateRange { get; set; }
    public ViolationsGroupItemViewModel[] ViolationsGroups { get; set; }
    /// <summary>
    /// This status defaults to NonCompliant and is not derived from its groups, so both built
    /// rotations show NonCompliant even when one group beneath them is Compliant or Potential.
    /// </summary>
    public ViolationStatus ViolationStatus { get; set; } = ViolationStatus.NonCompliant;
}

/// <summary>
/// Third level of the hierarchy, one rule per group, holding its own status and the matching
/// violation entries, and it can be expanded on its own.
/// </summary>
public class ViolationsGroupItemViewModel : BaseExpandableItem
{
    public string Name { get; set; }
    public ViolationStatus ViolationStatus { get; set; }
    /// <summary>
    /// This array is null when the initializer leaves it unset, as for the compliant group;
    /// otherwise it holds one or two entries in the built data.
    /// </summary>
    public ViolationItemViewModel[] Violations { get; set; }
}

/// <summary>
/// Leaf of the hierarchy, holding only descriptive text, with no status and no expand state.
/// </summary>
public class ViolationItemViewModel
{
    public string Description { get; set; }
}

/// <summary>
/// Base for items a view can open or close, and it reuses the toolkit's ObservableObject for
/// property change notification.
/// </summary>
public abstract class BaseExpandableItem : CommunityToolkit.Mvvm.ComponentModel.ObservableObject
{
    /// <summary>
    /// Starts false, so every rotation and group is shown collapsed until something sets the flag.
    /// </summary>
    private bool _isExpanded = false;

    public bool IsExpanded
    {
        get => _isExpanded;
        // SetProperty stores the value and raises PropertyChanged only when the new value differs
        // from the stored one, so setting the same value again sends no notification.
        set => SetProperty(ref _isExpanded, value);
    }
}

/// <summary>
/// This type carries no data. It only fills the navigation input type of the base view model.
/// </summary>
public class ViolationListNavigationArgs
{
}
