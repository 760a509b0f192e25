namespace DaltaVik.CustomerUI.Models;

// This class represents the values for the main page "Messages" card view
public class Notification
{
    /// <summary>
    /// The count is a string so LoadPageValues can show it as the other cards.
    /// </summary>
    public string UnreadMessages;
}

// This class represents the messages of a service call and where their attachments are kept
public class NotificationList
{
    /// <summary>
    /// The folder of message attachments (the NotificationAttachmentPath option); "" when
    /// attachments are not kept.
    /// </summary>
    public string GetTargetPath()
    {
        return Globals.Configuration.GetOption("NotificationAttachmentPath");
    }
}
