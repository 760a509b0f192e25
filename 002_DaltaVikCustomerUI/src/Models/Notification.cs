using System;
using System.Collections.Generic;
using DG.DB;
using Environment = Globals.Environment;
using Rights = Globals.Environment.Constants.enmRightsFeatures;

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

    public List<NotificationMessage> Notifications { get; set; } = new();
    /// <summary>
    /// The largest attachment a message may carry, in KB (GetMaxAttachSize).
    /// </summary>
    public int MaxAttachFileSize { get; set; }

    /// <summary>
    /// The NotificationMaxAttachSize option; 0 when it is not set.
    /// </summary>
    public int GetMaxAttachSize()
    {
        return int.TryParse(Globals.Configuration.GetOption("NotificationMaxAttachSize"), out int iSize) ? iSize : 0;
    }

    /// <summary>
    /// The call's unread messages to the session's contact (or to all the customer's contacts),
    /// oldest first; none without the right. bMarkAsRead marks them read.
    /// </summary>
    public void LoadUnreadForCall(int iCallID, bool bMarkAsRead, Rights enmFeature)
    {
        if ((Environment.Session.FeatureMask & (int)enmFeature) == 0) return;
        SQLString sWhere = new SQLString(" WHERE CallID = [@CallID] AND ReadDate IS NULL AND (ContactID IS NULL OR ContactID = [@ContactID])");
        sWhere.addInt("@CallID", iCallID);
        sWhere.addInt("@ContactID", Environment.Session.ContactID);
        if (Connection.ExecuteSQLStringWithRs("SELECT NotificationID, Message, Attachment, Created FROM WebNotifications" + sWhere.getSQLString() + " ORDER BY Created, NotificationID", out Results rs))
        {
            while (rs.HasMoreRecords())
            {
                Notifications.Add(new NotificationMessage { NotificationID = rs.NZFieldValueForceInt("NotificationID"), Message = rs.NZFieldValueString("Message"),
                    Attachment = rs.NZFieldValueString("Attachment"), Created = rs.NZFieldValueDateTime("Created") });
                rs.MoveNext();
            }
        }
        Connection.CloseResults(rs);
        if (bMarkAsRead && Notifications.Count > 0)
        {
            Connection.ExecuteSQLString("UPDATE WebNotifications SET ReadDate = GETDATE()" + sWhere.getSQLString());
        }
    }
}

// This class represents one message on a service call, with the name of its attached file
public class NotificationMessage
{
    public int NotificationID { get; set; }
    public string Message { get; set; } = "";
    public string Attachment { get; set; } = "";
    public DateTime Created { get; set; }
}
