/*
 * Carries a notification as JSON with type, title, message, url and free-form data.
 */
using Newtonsoft.Json;
namespace com.evtaro.einvoice.core.Models
{
    public class Notify
    {
        /// <summary>
        /// Empty constructor leaves every property null.
        /// </summary>
        public Notify()
        {

        }
        /// <summary>
        /// Fills only type, title and message, so Url and Data stay null.
        /// </summary>
        public Notify(string type, string title, string message)
        {
            Type = type;
            Title = title;
            Message = message;
        }
        [JsonProperty("type")]
        public string Type { get; set; }
        [JsonProperty("title")]
        public string Title { get; set; }
        [JsonProperty("message")]
        public string Message { get; set; }
        [JsonProperty("url")]
        public string Url { get; set; }
        [JsonProperty("data")]
        public object Data { get; set; }
    }
}
