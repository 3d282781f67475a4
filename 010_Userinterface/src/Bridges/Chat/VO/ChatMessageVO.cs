/*
 * Wraps a network chat message for the UI and splits a leading "[Type]" tag off its text: the
 * constructor stores the matched ChatMessageType in Type and the remaining text for Message, while
 * Id and the sender fields read straight through to the wrapped message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Engine;
using Game.Social;
using EngineOnline.OnlinePlatform;

namespace UserInterface.Bridges.Chat.VO
{
	public class ChatMessageVO : VariableObject
	{
		public string Id
		{
			get { return network.Id; }
		}
				
		public ChatMessageType Type { get; set; }
        public ChatMessage network;
        private string displayedMessage;

		public string Message
		{
			get { return displayedMessage ?? network.Message; }
		}

		public string SenderId
		{
			get { return (string)network.Sender.Credential; }
		}

		public string SenderName
		{
            get { return network.Sender.Nickname; }
        }

		public int SenderLevel { get; set; }

		public string SenderPortrait
		{
            get { return network.Sender.AvatarUrl; }
        }

		public string ItemName { get; set; }

		private static IEnumerable<ChatMessageType> GetTypes()
		{
			return System.Enum.GetValues(typeof(ChatMessageType)).Cast<ChatMessageType>();
		}

		private static ChatMessageType GetMessageAndType(string message, out string displayed)
		{
			displayed = message;
			// The first enum value whose bracketed name starts the text wins; null text matches
			// none, which leaves the enum's default value.
			var type = GetTypes().FirstOrDefault(t => message?.StartsWith("[" + t.ToString() + "]") ?? false);
			if (type != ChatMessageType.Invalid)
			{
				// E.g. with an enum value named X, the text "[X]hi" is displayed as "hi".
				displayed = message.Substring(("[" + type.ToString() + "]").Length);
			}
			return type;
		}
        
		public ChatMessageVO(ChatMessage message)
		{
            network = message;
			Type = GetMessageAndType(network.Message, out displayedMessage);
		}
	}
}
