// Stands in for Xamarin.Essentials.Email: the host has no mail app, so a composed message is
// written to an outbox folder in the local application data folder (the message as text, its
// attachments copied beside it) and the folder is printed.
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Email
    {
        public static Task ComposeAsync(EmailMessage message)
        {
            string outbox = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "outbox");
            string stamp = DateTime.Now.ToString("yyyyMMdd_HHmmss_fff");
            string folder = Path.Combine(outbox, stamp);
            for (int i = 2; Directory.Exists(folder); i++)
            {
                folder = Path.Combine(outbox, stamp + "_" + i);
            }
            Directory.CreateDirectory(folder);

            var text = new StringBuilder();
            text.AppendLine("Subject: " + message.Subject);
            foreach (EmailAttachment attachment in message.Attachments)
            {
                text.AppendLine("Attachment: " + Path.GetFileName(attachment.FullPath));
                File.Copy(attachment.FullPath, Path.Combine(folder, Path.GetFileName(attachment.FullPath)));
            }
            text.AppendLine();
            text.AppendLine(message.Body);
            File.WriteAllText(Path.Combine(folder, "message.txt"), text.ToString());

            Console.WriteLine("[email] \"" + message.Subject + "\" written to " + folder);
            return Task.CompletedTask;
        }
    }
}
