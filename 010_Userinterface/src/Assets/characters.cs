/*
 * Holds relative image paths for character art in characters/. Named characters come as pairs: a
 * _face and a _full image with the same stem. Customer portraits for orders are numbered 0 to 21.
 * Each property is static and publicly settable, so one assignment redirects every reader for the
 * rest of the process.
 */
namespace UserInterface.Assets
{
	public class characters
	{
		/// <summary>
		/// Ten stems have both a _face and a _full entry: cool_dude, dumb_dude, geek_gal, hip_gal,
		/// idiot_gal, lady_gal, nerd_dude, sir_dude, special_order and tutorial. Adding a character
		/// in the same style means adding both entries.
		/// </summary>
		public static string cool_dude_face { get; set; } = "characters/cool_dude_face.png";
		public static string cool_dude_full { get; set; } = "characters/cool_dude_full.png";
		public static string dumb_dude_face { get; set; } = "characters/dumb_dude_face.png";
		public static string dumb_dude_full { get; set; } = "characters/dumb_dude_full.png";
		public static string geek_gal_face { get; set; } = "characters/geek_gal_face.png";
		public static string geek_gal_full { get; set; } = "characters/geek_gal_full.png";
		public static string hip_gal_face { get; set; } = "characters/hip_gal_face.png";
		public static string hip_gal_full { get; set; } = "characters/hip_gal_full.png";
		public static string idiot_gal_face { get; set; } = "characters/idiot_gal_face.png";
		public static string idiot_gal_full { get; set; } = "characters/idiot_gal_full.png";
		public static string lady_gal_face { get; set; } = "characters/lady_gal_face.png";
		public static string lady_gal_full { get; set; } = "characters/lady_gal_full.png";
		public static string nerd_dude_face { get; set; } = "characters/nerd_dude_face.png";
		public static string nerd_dude_full { get; set; } = "characters/nerd_dude_full.png";
		/// <summary>
		/// The 22 orders_customer entries are listed in text order, so 10 through 19 come before 2,
		/// and 20 and 21 come before 3. The number is only part of the name; there is no array or
		/// indexer here, so a numeric choice such as 7 must be mapped to orders_customer_7 by the
		/// caller.
		/// </summary>
		public static string orders_customer_0 { get; set; } = "characters/orders_customer_0.png";
		public static string orders_customer_1 { get; set; } = "characters/orders_customer_1.png";
		public static string orders_customer_10 { get; set; } = "characters/orders_customer_10.png";
		public static string orders_customer_11 { get; set; } = "characters/orders_customer_11.png";
		public static string orders_customer_12 { get; set; } = "characters/orders_customer_12.png";
		public static string orders_customer_13 { get; set; } = "characters/orders_customer_13.png";
		public static string orders_customer_14 { get; set; } = "characters/orders_customer_14.png";
		public static string orders_customer_15 { get; set; } = "characters/orders_customer_15.png";
		public static string orders_customer_16 { get; set; } = "characters/orders_customer_16.png";
		public static string orders_customer_17 { get; set; } = "characters/orders_customer_17.png";
		public static string orders_customer_18 { get; set; } = "characters/orders_customer_18.png";
		public static string orders_customer_19 { get; set; } = "characters/orders_customer_19.png";
		public static string orders_customer_2 { get; set; } = "characters/orders_customer_2.png";
		public static string orders_customer_20 { get; set; } = "characters/orders_customer_20.png";
		public static string orders_customer_21 { get; set; } = "characters/orders_customer_21.png";
		public static string orders_customer_3 { get; set; } = "characters/orders_customer_3.png";
		public static string orders_customer_4 { get; set; } = "characters/orders_customer_4.png";
		public static string orders_customer_5 { get; set; } = "characters/orders_customer_5.png";
		public static string orders_customer_6 { get; set; } = "characters/orders_customer_6.png";
		public static string orders_customer_7 { get; set; } = "characters/orders_customer_7.png";
		public static string orders_customer_8 { get; set; } = "characters/orders_customer_8.png";
		public static string orders_customer_9 { get; set; } = "characters/orders_customer_9.png";
		/// <summary>
		/// sir_dude follows the same face and full pairing; it sits after the numbered customers
		/// only because the entries are sorted alphabetically.
		/// </summary>
		public static string sir_dude_face { get; set; } = "characters/sir_dude_face.png";
		public static string sir_dude_full { get; set; } = "characters/sir_dude_full.png";
		public static string special_order_face { get; set; } = "characters/special_order_face.png";
		public static string special_order_full { get; set; } = "characters/special_order_full.png";
		public static string tutorial_face { get; set; } = "characters/tutorial_face.png";
		public static string tutorial_full { get; set; } = "characters/tutorial_full.png";
	}
}
