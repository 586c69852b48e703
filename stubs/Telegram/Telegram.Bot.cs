// Stand-in for Telegram.Bot (the served 22.x no longer has SendTextMessageAsync): posts the message
// to the Bot API's sendMessage method.
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Telegram.Bot.Types;
using Telegram.Bot.Types.Enums;

namespace Telegram.Bot.Types.Enums
{
    /// <summary>
    /// Returns the raw response body as a string, where the library's method returns a Message; a
    /// failed request throws HttpRequestException here rather than the library's
    /// ApiRequestException.
    /// </summary>
    public enum ParseMode { Markdown, Html, MarkdownV2 }
}

namespace Telegram.Bot.Types
{
    public class ChatId
    {
        public ChatId(string identifier) { Identifier = identifier; }
        public string Identifier { get; }
        public override string ToString() => Identifier;
    }
}

namespace Telegram.Bot
{
    public class TelegramBotClient
    {
        private static readonly HttpClient Http = new HttpClient();
        private readonly string token;

        public TelegramBotClient(string token) { this.token = token; }

        public string BaseUrl { get; set; } = "https://api.telegram.org";

        public async Task<string> SendTextMessageAsync(ChatId chatId, string text, ParseMode parseMode = ParseMode.Markdown)
        {
            string json = JsonConvert.SerializeObject(new { chat_id = chatId.Identifier, text, parse_mode = parseMode.ToString() });
            var response = await Http.PostAsync($"{BaseUrl}/bot{token}/sendMessage", new StringContent(json, System.Text.Encoding.UTF8, "application/json"));
            string body = await response.Content.ReadAsStringAsync();
            response.EnsureSuccessStatusCode();
            return body;
        }
    }
}
