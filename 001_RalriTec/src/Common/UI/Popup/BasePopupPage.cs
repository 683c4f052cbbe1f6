/*
 * Empty Mopups PopupPage subclass used as a shared base, as UndoPopup does.
 */
using Mopups.Pages;

namespace RalriTec.Common.UI.Popup;

public class BasePopupPage : PopupPage
{
}
