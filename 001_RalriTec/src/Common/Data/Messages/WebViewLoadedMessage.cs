/*
 * Messenger message carrying a bool value, named show, about web view loading.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace RalriTec.Common.Data.Messages
{
    public class WebViewLoadedMessage : ValueChangedMessage<bool>
    {
        public WebViewLoadedMessage(bool show) : base(show)
        {
        }
    }
}
