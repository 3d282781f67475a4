/*
 * Holds one static property per image in the chat asset folder, each starting as "chat/<name>.png"
 * and kept until some code assigns a new value through its public setter, which then applies to
 * every reader in the process.
 */
using System.Linq;

using System.Diagnostics.CodeAnalysis;

namespace UserInterface.Assets
{
	/// <summary>
	/// Class that contains an entry to each asset from assets folder.
	/// </summary>
	public class chat
	{
		#pragma warning disable 1591

		static public string btn_large_blue
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "chat/btn_large_blue.png";
		/// <summary>
		/// Independent of common.btn_close; the two name different files in different folders.
		/// </summary>
		static public string button_close
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "chat/button_close.png";
		static public string chat_banner
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "chat/chat_banner.png";
		static public string chat_bottom
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "chat/chat_bottom.png";
		static public string chat_separator
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "chat/chat_separator.png";
		/// <summary>
		/// Mixed case is kept in the path, so it must match the file name exactly where the file
		/// system is case-sensitive.
		/// </summary>
		static public string gradientMap_alpha_50
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "chat/gradientMap_alpha_50.png";
		static public string icon_chat
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "chat/icon_chat.png";
		static public string main_frame_chat
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "chat/main_frame_chat.png";
		static public string profile_outline_friend_white
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "chat/profile_outline_friend_white.png";
		static public string scrolling01
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "chat/scrolling01.png";
	}
}
