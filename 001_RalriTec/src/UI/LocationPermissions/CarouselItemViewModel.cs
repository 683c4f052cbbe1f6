/*
 * Holds the image, title, subtitle and description of one carousel page; the location permission
 * view model builds two on Android and three elsewhere.
 */
namespace RalriTec.UI.LocationPermissions;

public class CarouselItemViewModel
{
    /// <summary>
    /// Arguments are stored as given, with no null checks.
    /// </summary>
    public CarouselItemViewModel(string image, string title, string subTitle, string description)
    {
        Image = image;
        Title = title;
        SubTitle = subTitle;
        Description = description;
    }

    public string Image { get; set; }
    public string Title { get; set; }
    public string SubTitle { get; set; }
    public string Description { get; set; }
}
