using RalriTec.Abstract;
using RalriTec.Common.Settings;
using RalriTec.Common.UI.Abstract;
using RalriTec.Resources.Localization.NonDependencyResources;
using RalriTec.UI.Geofencing.GeofenceHistory;



namespace RalriTec.UI.Geofencing.EditRecord;
/// <summary>
/// Страница для редактирования записей геозоны
/// </summary>
public partial class EditRecordPage : BasePageWithResult<EditRecordPageViewModel, EditRecordNavigationArgs, bool>

{
    /// <summary>
    /// Создаёт новый экземпляр <see cref="EditRecordPage"/> с результирующим значением <see langword="bool"/>
    /// </summary>
    /// <param name="navigationArgs">Аргументы навигации</param>
    public EditRecordPage(EditRecordNavigationArgs navigationArgs) : base(navigationArgs)
	{
		InitializeComponent();
	}
}
