/*
 * Writes a message to the NLog logger and, when asked, also records it through DatabaseHandler and
 * sends it to a Telegram group. The remote path reads the current device from
 * MainViewModel.Instance and picks a chat id from the device's group. It then sends an HTML
 * message holding the device name, the content, the value from AnydeskHandler.GetAnydeskId and the
 * local time.
 */
using NLog;
using SelfUI.ViewModel;
using System;
using Telegram.Bot;
using Telegram.Bot.Types;
using Telegram.Bot.Types.Enums;

namespace SelfUI.Handlers
{
    public static class LogHandler
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        private static readonly TelegramBotClient bot = new TelegramBotClient("YOUR_TELEGRAM_BOT_TOKEN");
        public static void Log(string content, bool telegram = false)
        {
            logger.Info(content);

            if (telegram)
            {
                string groupId = string.Empty;

                // A group not listed here leaves groupId empty; every listed group maps to the
                // same chat.
                switch (MainViewModel.Instance.Device.Group)
                {
                    case Enums.GROUP_TYPES.EUROPE:
                    case Enums.GROUP_TYPES.ASIA:
                    case Enums.GROUP_TYPES.AMERICA:
                    case Enums.GROUP_TYPES.AFRICA:
                    case Enums.GROUP_TYPES.AUSTRAILIA:
                    case Enums.GROUP_TYPES.INDONESIA:
                    case Enums.GROUP_TYPES.MALAYSIA:
                    case Enums.GROUP_TYPES.PHILIPPINE:
                        groupId = "-4828774100";
                        break;
                }

                string message = "<strong><strong> &#x1F4A5 INFORMATION &#x1F4A5 </strong></strong>\n" +
                       "<strong>CIHAZ : "+ MainViewModel.Instance.Device.DeviceName + " </strong >\n" +
                       "<strong>MESAJ: "+ content+ " </strong >\n" +
                       "<strong>ANYDESK: "+AnydeskHandler.GetAnydeskId()+ " </strong >\n" +
                       "<strong>TARIH : "+DateTime.Now.ToString()+ " </strong >\n\n";
                DatabaseHandler.AddCallCenterLog(MainViewModel.Instance.Device.DeviceName,content);

                // The send is queued and not awaited, so Log returns before it completes, after
                // the database entry has been written.
                System.Threading.Tasks.Task.Run(async () =>
                {
                   await bot.SendTextMessageAsync(new ChatId(groupId), message, parseMode: ParseMode.Html);
                });

            }
           
        }
    }
}
