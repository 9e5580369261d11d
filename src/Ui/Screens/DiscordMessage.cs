/*
 * Plain serializable data for a Discord webhook message: content text, sender username and avatar
 * URL, and embeds with title, description and image URL; ErrorScreenLayout fills it and serializes
 * it with Newtonsoft.Json.
 */
using System;
using UnityEngine;

namespace Ixmezo.Ui.Screens
{
    [Serializable]
    public class DiscordMessage
    {
        [Serializable]
        public class DiscordImage
        {
            public string url;
        }

        [Serializable]
        public class Embed
        {
            public string title;
            public string description;
            public DiscordImage image;
        }

        public string message;
        public string avatar_url;

        public string content;
        public Embed[] embeds;
        public string username;
    }
}
