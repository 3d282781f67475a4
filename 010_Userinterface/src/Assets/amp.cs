/*
 * Maps names to image paths for the amp screens in two sets: backgrounds and decorations directly
 * under amp/, and make logos under amp/make/. Each property is static with a public setter, so one
 * assignment replaces the path for all callers from then on. Nothing here loads a file; the
 * strings are only relative paths that other code resolves.
 */
namespace UserInterface.Assets
{
	public class amp
	{
		/// <summary>
		/// Paths are relative, with forward slashes and a .png extension. The class adds no root
		/// directory, so whatever consumes them supplies the base location.
		/// </summary>
		public static string arrow { get; set; } = "amp/arrow.png";
		public static string audi_bg { get; set; } = "amp/audi_bg.png";
		public static string bmw_bg { get; set; } = "amp/bmw_bg.png";
		public static string cadillac_bg { get; set; } = "amp/cadillac_bg.png";
		public static string chevrolet_bg { get; set; } = "amp/chevrolet_bg.png";
		public static string chrysler_bg { get; set; } = "amp/chrysler_bg.png";
		public static string claim_bg { get; set; } = "amp/claim_bg.png";
		public static string dodge_bg { get; set; } = "amp/dodge_bg.png";
		public static string ferrari_bg { get; set; } = "amp/ferrari_bg.png";
		public static string ford_bg { get; set; } = "amp/ford_bg.png";
		public static string glow_car { get; set; } = "amp/glow_car.png";
		public static string gradient_wip { get; set; } = "amp/gradient_wip.png";
		/// <summary>
		/// icn_star_empty and icn_star_full are a pair of separate entries, and the caller chooses
		/// between them.
		/// </summary>
		public static string icn_star_empty { get; set; } = "amp/icn_star_empty.png";
		public static string icn_star_full { get; set; } = "amp/icn_star_full.png";
		public static string jaguar_bg { get; set; } = "amp/jaguar_bg.png";
		public static string koenigsegg_bg { get; set; } = "amp/koenigsegg_bg.png";
		public static string lamborghini_bg { get; set; } = "amp/lamborghini_bg.png";
		public static string lock_glow { get; set; } = "amp/lock_glow.png";
		public static string make_glow { get; set; } = "amp/make_glow.png";
		public static string maserati_bg { get; set; } = "amp/maserati_bg.png";
		public static string mazda_bg { get; set; } = "amp/mazda_bg.png";
		public static string mclaren_bg { get; set; } = "amp/mclaren_bg.png";
		public static string mercedes_bg { get; set; } = "amp/mercedes_bg.png";
		public static string mitsubishi_bg { get; set; } = "amp/mitsubishi_bg.png";
		public static string nissan_bg { get; set; } = "amp/nissan_bg.png";
		public static string porsche_bg { get; set; } = "amp/porsche_bg.png";
		public static string reward_bg { get; set; } = "amp/reward_bg.png";
		public static string subaru_bg { get; set; } = "amp/subaru_bg.png";
		public static string toyota_bg { get; set; } = "amp/toyota_bg.png";
		public static string volkswagen_bg { get; set; } = "amp/volkswagen_bg.png";
		/// <summary>
		/// Each make has a background entry ending in _bg above and a logo entry here with the same
		/// stem. For example, audi_bg gives amp/audi_bg.png and audi gives amp/make/audi.png.
		/// Nothing derives one list from the other, so both must be kept in step by hand.
		/// </summary>
		public static string audi { get; set; } = "amp/make/audi.png";
		public static string bmw { get; set; } = "amp/make/bmw.png";
		public static string cadillac { get; set; } = "amp/make/cadillac.png";
		public static string chevrolet { get; set; } = "amp/make/chevrolet.png";
		public static string chrysler { get; set; } = "amp/make/chrysler.png";
		public static string dodge { get; set; } = "amp/make/dodge.png";
		public static string ferrari { get; set; } = "amp/make/ferrari.png";
		public static string ford { get; set; } = "amp/make/ford.png";
		public static string jaguar { get; set; } = "amp/make/jaguar.png";
		public static string koenigsegg { get; set; } = "amp/make/koenigsegg.png";
		public static string lamborghini { get; set; } = "amp/make/lamborghini.png";
		public static string maserati { get; set; } = "amp/make/maserati.png";
		public static string mazda { get; set; } = "amp/make/mazda.png";
		public static string mclaren { get; set; } = "amp/make/mclaren.png";
		public static string mercedes { get; set; } = "amp/make/mercedes.png";
		public static string mitsubishi { get; set; } = "amp/make/mitsubishi.png";
		public static string nissan { get; set; } = "amp/make/nissan.png";
		public static string porsche { get; set; } = "amp/make/porsche.png";
		public static string subaru { get; set; } = "amp/make/subaru.png";
		public static string toyota { get; set; } = "amp/make/toyota.png";
		public static string volkswagen { get; set; } = "amp/make/volkswagen.png";
		/// <summary>
		/// star_green is stored under amp/make/ beside the logos, but it has no matching _bg entry.
		/// </summary>
		public static string star_green { get; set; } = "amp/make/star_green.png";
	}
}
