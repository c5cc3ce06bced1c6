/*
 * Sends plain-text mail over SMTP using server, port, SSL and credential settings held in this
 * service's properties, and checks address syntax with a regular expression. The static
 * GetEmailService overloads fetch the instance by name from a ServicesList, by default the shared
 * one under "EmailService". Both SendEmail paths validate the server and addresses first, build a
 * MailMessage, add attachments from file paths or from one stream, then open an SmtpClient for
 * each call. Failures at any step are logged with the exception and thrown again to the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Net;
using System.Net.Mail;
using System.Net.Security;
using log4net;

namespace MelbeMex.Sys.Services.Email
{
	public class EmailService : ServiceBaseClass, IEmailService
	{
		public static IEmailService GetEmailService()
		{
			return GetEmailService("EmailService");
		}

		public static IEmailService GetEmailService(string name)
		{
			return GetEmailService(ServicesList.Instance, name);
		}

		/// <summary>
		/// Throws ServiceNotFoundException when nothing is registered under name, and
		/// ServiceInterfaceNotSupportedException when the registered service does not implement
		/// IEmailService.
		/// </summary>
		public static IEmailService GetEmailService(ServicesList servicesList, string name)
		{
			IService s = servicesList[name];
			if (s == null) throw new ServiceNotFoundException(name);
			if (!(s is IEmailService)) throw new ServiceInterfaceNotSupportedException(name, "IEmailService");
			return s as IEmailService;
		}

		private ILog _log = LogManager.GetLogger(typeof(EmailService));

		public EmailService()
			: base("EmailService")
		{
			// Port 25 is the default; SMTPServer has no default and must be set before sending, as
			// ValidateParameters checks it.
			SMTPPort = 25;
		}

		public string SMTPServer
		{
			get;
			set;
		}

		public int SMTPPort
		{
			get;
			set;
		}
        public bool SMTPEnableSsl
        {
            get;
            set;
        }

		public string SMTPUsername
		{
			get;
			set;
		}

		public string SMTPPassword
		{
			get;
			set;
		}

		public bool IsEmailAddress(string address)
		{
			if (address == null) return false;
			if (address.Trim().Length == 0) return false;
			// Accepts a local part of letters, digits and _ - . +, then either a bracketed group
			// of three dotted 1–3 digit numbers or one or more labels each ending in a dot, and
			// finally two or more letters or 1–3 digits with an optional closing bracket; a domain
			// with no dot fails because every label must end in one.
			string pattern = @"^([a-zA-Z0-9_\-\.\+]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\.)+))([a-zA-Z]{2,}|[0-9]{1,3})(\]?)$";
			Regex emailPattern = new Regex(pattern);
			if (emailPattern.IsMatch(address)) return true;
			return false;
		}

		public void SendEmail(string emailTo, string emailFrom, string subject, string message)
		{
			SendEmail(emailTo, emailFrom, subject, message, new List<string>());
		}

		public void SendEmail(string emailTo, string emailFrom, string subject, string message, List<string> attachments)
		{
			try
			{
				ValidateParameters(emailTo, emailFrom);
				MailMessage mail = new MailMessage(emailFrom, emailTo, subject, message);
				// Disposing the attachments closes their files.
				using (mail.Attachments)
				{
					// A null list is allowed and sends without attachments; a missing file aborts
					// before anything is sent.
					if (attachments != null)
					{
						foreach (string attachment in attachments)
						{
							if (!System.IO.File.Exists(attachment))
							{
								throw new Exception(string.Format("Can't find attachment {0}", attachment));
							}
							mail.Attachments.Add(new Attachment(attachment));
						}
					}
					using (SmtpClient smtp = new SmtpClient(SMTPServer, SMTPPort))
					{
						// Credentials are sent only when a non-blank username is set; SSL is
						// switched on when configured and otherwise left at the SmtpClient
						// default.
						if (!String.IsNullOrWhiteSpace(SMTPUsername))
						{
							smtp.Credentials = new NetworkCredential(SMTPUsername, SMTPPassword);
						}
                        if (SMTPEnableSsl)
                        {
                            smtp.EnableSsl = true;
                        }
						smtp.Send(mail);
					}
				}
				_log.InfoFormat("sent email to {0} from {1}", emailTo, emailFrom);
				_log.DebugFormat("subject: {0} message: {1}", subject, message);
			}
			catch (System.Exception e)
			{
				_log.Error(string.Format("Unable to send Email: {0}", e.Message), e);
				throw e;
			}
		}

		public void SendEmail(string emailTo, string emailFrom, string subject, string message, Stream attachment, string name, string mimeType)
		{
			try
			{
				ValidateParameters(emailTo, emailFrom);

				MailMessage mail = new MailMessage(emailFrom, emailTo, subject, message);
				// The caller keeps the stream, as this overload disposes neither the message nor
				// its attachment.
				if (attachment != null) mail.Attachments.Add(new Attachment(attachment, name, mimeType));

				using (SmtpClient smtp = new SmtpClient(SMTPServer, SMTPPort))
				{
					if (!String.IsNullOrWhiteSpace(SMTPUsername))
					{
						smtp.Credentials = new NetworkCredential(SMTPUsername, SMTPPassword);
					}
                    if (SMTPEnableSsl)
                    {
                        smtp.EnableSsl = true;
                    }
					smtp.Send(mail);
				}
				_log.InfoFormat("sent email to {0} from {1}", emailTo, emailFrom);
				_log.DebugFormat("subject: {0} message: {1}", subject, message);
			}
			catch (System.Exception e)
			{
				_log.Error(string.Format("Unable to send Email: {0}", e.Message), e);
				throw e;
			}
		}

		private void ValidateParameters(string emailTo, string emailFrom)
		{
			// The server is checked before the addresses, and a whitespace-only address passes the
			// empty check but then fails as invalid.
			if (string.IsNullOrEmpty(SMTPServer))
			{
				throw new Exception("SMTP Server has not been defined");
			}
			if (string.IsNullOrEmpty(emailTo))
			{
				throw new Exception("emailTo address has not been defined");
			}
			if (!IsEmailAddress(emailTo))
			{
				throw new Exception("emailTo address is invalid");
			}
			if (string.IsNullOrEmpty(emailFrom))
			{
				throw new Exception("emailFrom has not been defined");
			}
			if (!IsEmailAddress(emailFrom))
			{
				throw new Exception("emailFrom address is invalid");
			}
		}
	}
}
