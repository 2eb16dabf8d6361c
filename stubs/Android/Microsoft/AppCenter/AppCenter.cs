// Stands in for App Center (Microsoft.AppCenter, .Analytics, .Crashes): crash and analytics reports are accepted and not sent anywhere.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter
{
    public static partial class AppCenter
    {
        public static void Start(string appSecret, params Type[] services) { }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public partial class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null) { }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public delegate IEnumerable<ErrorAttachmentLog> GetErrorAttachmentsCallback(ErrorReport report);

    public partial class Crashes
    {
        /// <summary>
        /// The callback is only kept in the property, while App Center itself calls it for each
        /// crash report it sends, to add attachments.
        /// </summary>
        public static GetErrorAttachmentsCallback GetErrorAttachments { get; set; }

        public static void TrackError(Exception exception, IDictionary<string, string> properties = null, params ErrorAttachmentLog[] attachments) { }
    }

    public partial class ErrorReport { }

    public partial class ErrorAttachmentLog
    {
        private ErrorAttachmentLog(string text, string fileName)
        {
            Text = text;
            FileName = fileName;
        }

        public string Text { get; }
        public string FileName { get; }

        public static ErrorAttachmentLog AttachmentWithText(string text, string fileName) => new ErrorAttachmentLog(text, fileName);
    }
}
