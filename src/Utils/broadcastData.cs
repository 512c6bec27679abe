/*
 * Message shape for Newtonsoft.Json carrying a command name, text, a flag, an integer, a position
 * as x, y and z, a yaw angle and a client id.
 */
using Newtonsoft.Json;

namespace ChatsRevenge.Utils
{
    [JsonObject]
    class broadcastData
    {
        [JsonProperty]
        public string command { get; set; }


        [JsonProperty]
        public string text { get; set; }


        [JsonProperty]
        public bool BOOL { get; set; }


        public int INT { get; set; }

        [JsonProperty]
        public float x { get; set; }
        [JsonProperty]
        public float y { get; set; }
        [JsonProperty]
        public float z { get; set; }

        [JsonProperty]
        public float eulerY {  get; set; }

        [JsonProperty]
        public ulong clientId { get; set; }
    }
}
