/*
 * Holds one static property per image in the friends asset folder, each initialised to a relative
 * "friends/..." path no later than the first access to the class and replaceable for the whole
 * process through its public setter. Most file names equal the property name; icon_msgraph is the
 * one exception in this class.
 */
using System.Linq;

using System.Diagnostics.CodeAnalysis;

namespace UserInterface.Assets
{
	/// <summary>
	/// Class that contains an entry to each asset from assets folder.
	/// </summary>
	public class friends
	{
		#pragma warning disable 1591

		/// <summary>
		/// Only the path of the mask image; applying it to an avatar is not done here.
		/// </summary>
		static public string avatar_mask
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "friends/avatar_mask.png";
		static public string bg_hud_friend_level
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "friends/bg_hud_friend_level.png";
		static public string btn_fb
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "friends/btn_fb.png";
		static public string btn_friend_blue
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "friends/btn_friend_blue.png";
		static public string btn_friend_green
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "friends/btn_friend_green.png";
		static public string contextual_menu
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "friends/contextual_menu.png";
		static public string contextual_menu_arrow
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "friends/contextual_menu_arrow.png";
		static public string icon_add_friend
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "friends/icon_add_friend.png";
		/// <summary>
		/// The property name and file name both end in invit, so a search for the longer word
		/// misses this image.
		/// </summary>
		static public string icon_cancel_invit
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "friends/icon_cancel_invit.png";
		static public string icon_careful_facebook
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "friends/icon_careful_facebook.png";
		static public string icon_crew
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "friends/icon_crew.png";
		/// <summary>
		/// icon_facebook and icon_facebook2 are two files, and common.icon_Facebook, with a capital
		/// letter, is a third in another folder.
		/// </summary>
		static public string icon_facebook
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "friends/icon_facebook.png";
		static public string icon_facebook2
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "friends/icon_facebook2.png";
		static public string icon_gamecenter
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "friends/icon_gamecenter.png";
		/// <summary>
		/// icon_hide and icon_unhide are separate files; this class keeps no hidden state.
		/// </summary>
		static public string icon_hide
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "friends/icon_hide.png";
		static public string icon_unhide
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "friends/icon_unhide.png";
		static public string icon_visit
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "friends/icon_visit.png";
		static public string img_friend_generic
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "friends/img_friend_generic.png";
		static public string tab_bg
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "friends/tab_bg.png";
		/// <summary>
		/// icon_google, icon_apple, icon_device and icon_msgraph are declared after tab_bg, outside
		/// the order of the earlier entries; order has no effect on values.
		/// </summary>
		static public string icon_google
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "friends/icon_google.png";
		static public string icon_apple
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "friends/icon_apple.png";

		static public string icon_device
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "friends/icon_device.png";

		/// <summary>
		/// The file name differs from the property name here, so searching the friends folder for
		/// icon_msgraph finds no image; rename the file and this string together.
		/// </summary>
		static public string icon_msgraph
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "friends/microsoft.png";
	}
}
