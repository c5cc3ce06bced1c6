/*
 * Contract for checking address strings and sending email; the SendEmail overloads differ only in
 * attachments: none, a list of strings, or one stream with a name and MIME type.
 */
using System.IO;
using System.Collections.Generic;

namespace MelbeMex.Sys.Services.Email
{
    public interface IEmailService
    {
        bool IsEmailAddress(string address);

        void SendEmail(string emailTo, string emailFrom, string subject, string message);
        void SendEmail(string emailTo, string emailFrom, string subject, string message, List<string> attachments);
        void SendEmail(string emailTo, string emailFrom, string subject, string message, Stream attachment, string name, string mimeType);
    }
}
