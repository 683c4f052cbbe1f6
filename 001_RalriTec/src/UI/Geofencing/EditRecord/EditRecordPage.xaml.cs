using RalriTec.Common.UI.Abstract;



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
		// Builds the XAML layout. The bool result tells the records list whether to refilter after
		// editing.
		InitializeComponent();
	}
}
