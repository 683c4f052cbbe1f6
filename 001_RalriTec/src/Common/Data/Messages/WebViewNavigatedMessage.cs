/*
 * Messenger message carrying the URL string a web view navigated to.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace RalriTec.Common.Data.Messages;

public class WebViewNavigatedMessage : ValueChangedMessage<string>
{
    public WebViewNavigatedMessage(string url) : base(url)
    {
    }
}
