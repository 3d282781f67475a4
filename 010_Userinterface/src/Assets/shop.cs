/*
 * Holds a flat table of image asset paths for the shop screens. Every member of the shop class is
 * a public static string auto-property initialised to a relative path of the form
 * "shop/<name>.png", and in every entry <name> repeats the property's own identifier. There are no
 * methods, no instance state and no logic: callers read a property by name and pass the path on to
 * whatever loads the image. Each property has a public setter, so these values are shared,
 * mutable, process-wide state. Any assignment replaces the path for every later reader, and
 * nothing in the class checks or restores it.
 */
namespace UserInterface.Assets
{
    /// <summary>
    /// This is an ordinary public class, not a static one, so it could be instantiated, but an
    /// instance would carry nothing: every member is static and is reached through the type name,
    /// as in shop.arrow. The lowercase class name is the same as the folder prefix used in every
    /// path below. That lets a reader map a property to its file by eye, but the two are only kept
    /// in step by hand.
    /// </summary>
    public class shop
    {
		/// <summary>
		/// Static auto-property initialisers like this one run once, before the class's static
		/// members are first used, so each getter returns its literal until some code assigns a new
		/// value. The path has no leading slash and uses forward slashes, so it is resolved
		/// relative to whatever root the loader uses. This entry sits above the otherwise mostly
		/// alphabetical list. Position has no effect, because each entry is reached only by its
		/// name.
		/// </summary>
		public static string shop_menu_blueprint_shop { get; set; } = "shop/shop_menu_blueprint_shop.png";
		/// <summary>
		/// The generic interface pieces at the top (arrow, background, shadow, triangle and so on)
		/// follow the same rule as the item pictures. The property name is the file stem, the
		/// folder is always "shop/", and the extension is always ".png". Renaming an image file on
		/// disk therefore means editing the string literal here. Renaming only the property leaves
		/// the old file name in the value, and the two no longer mirror each other.
		/// </summary>
		public static string arrow { get; set; } = "shop/arrow.png";
		public static string background { get; set; } = "shop/background.png";
		public static string bg_building_title { get; set; } = "shop/bg_building_title.png";
		public static string bg_category { get; set; } = "shop/bg_category.png";
		/// <summary>
		/// The button images come as separate files for each visual state. btn_shop and
		/// btn_shop_deco each have a _locked counterpart, and btn_shop_green is a further plain
		/// variant. Nothing in this class picks between them; whichever code reads these properties
		/// decides which state to show. A new state needs its own property and its own file,
		/// because no path here is built from another.
		/// </summary>
		public static string btn_shop { get; set; } = "shop/btn_shop.png";
		public static string btn_shop_deco { get; set; } = "shop/btn_shop_deco.png";
		/// <summary>
		/// A locked entry differs from its unlocked partner only by the _locked suffix in both the
		/// identifier and the file name. For example, btn_shop_deco maps to
		/// "shop/btn_shop_deco.png" and btn_shop_deco_locked maps to
		/// "shop/btn_shop_deco_locked.png". Reassigning one of the pair does not change the other.
		/// </summary>
		public static string btn_shop_deco_locked { get; set; } = "shop/btn_shop_deco_locked.png";
		public static string btn_shop_green { get; set; } = "shop/btn_shop_green.png";
		public static string btn_shop_locked { get; set; } = "shop/btn_shop_locked.png";
		/// <summary>
		/// gradient_items and the later scrollgradient point to two separate files. Changing one
		/// path leaves the other untouched, so two views that both draw a gradient can end up
		/// showing different images if only one of them is reassigned.
		/// </summary>
		public static string gradient_items { get; set; } = "shop/gradient_items.png";
		/// <summary>
		/// The icn_ entries are category icons. Their prefix is icn_, not the icon_ used a few
		/// lines further down, so code or search that looks for one prefix will not find the other
		/// set. Each of these category icons has exactly one file, with no locked or selected
		/// variant listed here.
		/// </summary>
		public static string icn_assembly_store { get; set; } = "shop/icn_assembly_store.png";
		public static string icn_assembly_units { get; set; } = "shop/icn_assembly_units.png";
		public static string icn_decorations { get; set; } = "shop/icn_decorations.png";
		public static string icn_facilities { get; set; } = "shop/icn_facilities.png";
		public static string icn_production_buildings { get; set; } = "shop/icn_production_buildings.png";
		public static string icn_research { get; set; } = "shop/icn_research.png";
		public static string icn_service { get; set; } = "shop/icn_service.png";
		public static string icn_specializations { get; set; } = "shop/icn_specializations.png";
		/// <summary>
		/// icon_list and icon_thumbnail share the icon_ prefix but are not part of the numbered
		/// submenu series between them. Any code that walks the icon_submenu_ names by number would
		/// not reach these two.
		/// </summary>
		public static string icon_list { get; set; } = "shop/icon_list.png";
		/// <summary>
		/// The submenu icons carry a two-digit order number directly after icon_submenu_, followed
		/// by a word: 01car up to 07misc. The number is part of the identifier and the file name,
		/// so the word cannot be dropped. For example, icon_submenu_03 alone names no property; the
		/// full name is icon_submenu_03city.
		/// </summary>
		public static string icon_submenu_01car { get; set; } = "shop/icon_submenu_01car.png";
		public static string icon_submenu_02monument { get; set; } = "shop/icon_submenu_02monument.png";
		public static string icon_submenu_03city { get; set; } = "shop/icon_submenu_03city.png";
		public static string icon_submenu_04carshow { get; set; } = "shop/icon_submenu_04carshow.png";
		public static string icon_submenu_05factory { get; set; } = "shop/icon_submenu_05factory.png";
		public static string icon_submenu_06natural { get; set; } = "shop/icon_submenu_06natural.png";
		public static string icon_submenu_07misc { get; set; } = "shop/icon_submenu_07misc.png";
		/// <summary>
		/// icon_thumbnail is a single fixed path. Unlike the per-item shop_ entries, it is not tied
		/// to any item, so every reader receives the same file unless the property is reassigned.
		/// </summary>
		public static string icon_thumbnail { get; set; } = "shop/icon_thumbnail.png";
		public static string leftbar { get; set; } = "shop/leftbar.png";
		/// <summary>
		/// The _selected suffix marks a separate image for a highlighted state. No unselected
		/// counterpart named list_type exists in this class, so the normal state is drawn from some
		/// other asset or from none.
		/// </summary>
		public static string list_type_selected { get; set; } = "shop/list_type_selected.png";
		/// <summary>
		/// scrollgradient is written without an underscore, unlike gradient_items above. Names here
		/// are copied exactly from the file names, so the two are spelled differently and must be
		/// referenced exactly as they stand.
		/// </summary>
		public static string scrollgradient { get; set; } = "shop/scrollgradient.png";
		public static string shadow { get; set; } = "shop/shadow.png";
		/// <summary>
		/// From here on most entries start with shop_ followed by a group word (atomic, common,
		/// container, content, decoration, event, factory, menu, obstruction, path, service,
		/// special, storage, timedmodular, transformer, upgrade). The group word is only part of
		/// the name. No property groups them, so finding every member of a group means matching the
		/// identifier prefix.
		/// </summary>
		public static string shop_atomic_orders { get; set; } = "shop/shop_atomic_orders.png";
		public static string shop_atomic_part_orders { get; set; } = "shop/shop_atomic_part_orders.png";
		/// <summary>
		/// This entry is the only one in its shop_common_ group, and shop_factory_bakery further
		/// down is likewise alone in its group. A group prefix therefore does not promise more than
		/// one member.
		/// </summary>
		public static string shop_common_industrial { get; set; } = "shop/shop_common_industrial.png";
		/// <summary>
		/// The container entries each name a facility by one concatenated word, or by words joined
		/// with underscores as in bearing_facility and relay_facility. The split is copied from the
		/// file names, so the two forms cannot be swapped.
		/// </summary>
		public static string shop_container_batteryplant { get; set; } = "shop/shop_container_batteryplant.png";
		public static string shop_container_bearing_facility { get; set; } = "shop/shop_container_bearing_facility.png";
		public static string shop_container_bodyplant { get; set; } = "shop/shop_container_bodyplant.png";
		public static string shop_container_computerchipplant { get; set; } = "shop/shop_container_computerchipplant.png";
		public static string shop_container_engineblockplant { get; set; } = "shop/shop_container_engineblockplant.png";
		public static string shop_container_exhaustsystemplant { get; set; } = "shop/shop_container_exhaustsystemplant.png";
		public static string shop_container_glassplant { get; set; } = "shop/shop_container_glassplant.png";
		public static string shop_container_relay_facility { get; set; } = "shop/shop_container_relay_facility.png";
		/// <summary>
		/// shop_content_ entries use a different group word from the shop_container_ entries above.
		/// Although bearing_tubeslots echoes bearing_facility, there is no link between the two
		/// properties beyond the text of their names.
		/// </summary>
		public static string shop_content_bearing_tubeslots { get; set; } = "shop/shop_content_bearing_tubeslots.png";
		public static string shop_content_hammer { get; set; } = "shop/shop_content_hammer.png";
		/// <summary>
		/// The shop_decoration_ group is by far the largest, running down to the windturbines
		/// entry. Every item keeps the full shop_decoration_ prefix in both the identifier and the
		/// file name, so the file stem equals the identifier exactly. For example,
		/// shop_decoration_bleachers maps to "shop/shop_decoration_bleachers.png".
		/// </summary>
		public static string shop_decoration_americanflag { get; set; } = "shop/shop_decoration_americanflag.png";
		public static string shop_decoration_artdecocinema { get; set; } = "shop/shop_decoration_artdecocinema.png";
		public static string shop_decoration_autobahnsign { get; set; } = "shop/shop_decoration_autobahnsign.png";
		public static string shop_decoration_automatedparkinglot { get; set; } = "shop/shop_decoration_automatedparkinglot.png";
		public static string shop_decoration_bank_building { get; set; } = "shop/shop_decoration_bank_building.png";
		public static string shop_decoration_bleachers { get; set; } = "shop/shop_decoration_bleachers.png";
		public static string shop_decoration_bluecarpet { get; set; } = "shop/shop_decoration_bluecarpet.png";
		public static string shop_decoration_bmwlogostand { get; set; } = "shop/shop_decoration_bmwlogostand.png";
		public static string shop_decoration_bmwm3_showroom { get; set; } = "shop/shop_decoration_bmwm3_showroom.png";
		public static string shop_decoration_cablecar { get; set; } = "shop/shop_decoration_cablecar.png";
		public static string shop_decoration_cafesign { get; set; } = "shop/shop_decoration_cafesign.png";
		public static string shop_decoration_carshowbarrier { get; set; } = "shop/shop_decoration_carshowbarrier.png";
		public static string shop_decoration_cautionbarrier { get; set; } = "shop/shop_decoration_cautionbarrier.png";
		public static string shop_decoration_cctvpole { get; set; } = "shop/shop_decoration_cctvpole.png";
		public static string shop_decoration_chargingstation { get; set; } = "shop/shop_decoration_chargingstation.png";
		public static string shop_decoration_checkeredflag { get; set; } = "shop/shop_decoration_checkeredflag.png";
		public static string shop_decoration_chevelledesert { get; set; } = "shop/shop_decoration_chevelledesert.png";
		public static string shop_decoration_chevroletlogostand { get; set; } = "shop/shop_decoration_chevroletlogostand.png";
		public static string shop_decoration_cityplaza { get; set; } = "shop/shop_decoration_cityplaza.png";
		public static string shop_decoration_classiclightpole { get; set; } = "shop/shop_decoration_classiclightpole.png";
		public static string shop_decoration_classicstreetsign { get; set; } = "shop/shop_decoration_classicstreetsign.png";
		public static string shop_decoration_communitypool { get; set; } = "shop/shop_decoration_communitypool.png";
		public static string shop_decoration_concepthologram { get; set; } = "shop/shop_decoration_concepthologram.png";
		/// <summary>
		/// The deco_car_ entries form a sub-series inside the decorations, each naming a vehicle
		/// with words separated by underscores. Several vehicles also appear later as decorations
		/// without the deco_car_ infix. Those are separate properties pointing at separate files,
		/// so reassigning one leaves its look-alike unchanged.
		/// </summary>
		public static string shop_decoration_deco_car_bmw_m1 { get; set; } = "shop/shop_decoration_deco_car_bmw_m1.png";
		public static string shop_decoration_deco_car_bmw_m2 { get; set; } = "shop/shop_decoration_deco_car_bmw_m2.png";
		public static string shop_decoration_deco_car_bmw_m4_gts { get; set; } = "shop/shop_decoration_deco_car_bmw_m4_gts.png";
		public static string shop_decoration_deco_car_bmw_z4_e89 { get; set; } = "shop/shop_decoration_deco_car_bmw_z4_e89.png";
		public static string shop_decoration_deco_car_chevrolet_camaro_copo { get; set; } = "shop/shop_decoration_deco_car_chevrolet_camaro_copo.png";
		public static string shop_decoration_deco_car_chevrolet_chevelle_ss { get; set; } = "shop/shop_decoration_deco_car_chevrolet_chevelle_ss.png";
		public static string shop_decoration_deco_car_chevrolet_corvette_grandsport { get; set; } = "shop/shop_decoration_deco_car_chevrolet_corvette_grandsport.png";
		public static string shop_decoration_deco_car_dodge_charger_rt { get; set; } = "shop/shop_decoration_deco_car_dodge_charger_rt.png";
		public static string shop_decoration_deco_car_dodge_dart_gt { get; set; } = "shop/shop_decoration_deco_car_dodge_dart_gt.png";
		public static string shop_decoration_deco_car_dodge_viper_acr { get; set; } = "shop/shop_decoration_deco_car_dodge_viper_acr.png";
		public static string shop_decoration_deco_car_ferrari_488_gtb { get; set; } = "shop/shop_decoration_deco_car_ferrari_488_gtb.png";
		public static string shop_decoration_deco_car_ferrari_laferrari { get; set; } = "shop/shop_decoration_deco_car_ferrari_laferrari.png";
		public static string shop_decoration_deco_car_ford_fiesta_st { get; set; } = "shop/shop_decoration_deco_car_ford_fiesta_st.png";
		public static string shop_decoration_deco_car_ford_focus_rs { get; set; } = "shop/shop_decoration_deco_car_ford_focus_rs.png";
		public static string shop_decoration_deco_car_ford_mustangbullitt { get; set; } = "shop/shop_decoration_deco_car_ford_mustangbullitt.png";
		public static string shop_decoration_deco_car_ford_mustang_gt350 { get; set; } = "shop/shop_decoration_deco_car_ford_mustang_gt350.png";
		public static string shop_decoration_deco_car_jaguar_ftype_svrcoupe { get; set; } = "shop/shop_decoration_deco_car_jaguar_ftype_svrcoupe.png";
		public static string shop_decoration_deco_car_lamborghini_centenario { get; set; } = "shop/shop_decoration_deco_car_lamborghini_centenario.png";
		public static string shop_decoration_deco_car_lamborghini_terzo_millennio { get; set; } = "shop/shop_decoration_deco_car_lamborghini_terzo_millennio.png";
		/// <summary>
		/// Digits inside a name, such as the four-digit group at the end of this identifier, are
		/// part of the file name like any other character. They carry no meaning in this class and
		/// are not parsed here.
		/// </summary>
		public static string shop_decoration_deco_car_mclaren_p1_2016 { get; set; } = "shop/shop_decoration_deco_car_mclaren_p1_2016.png";
		public static string shop_decoration_deco_car_mitsubishi_eclipse { get; set; } = "shop/shop_decoration_deco_car_mitsubishi_eclipse.png";
		public static string shop_decoration_deco_car_mitsubishi_lancer_evo { get; set; } = "shop/shop_decoration_deco_car_mitsubishi_lancer_evo.png";
		public static string shop_decoration_deco_car_nissan_370z_nismo { get; set; } = "shop/shop_decoration_deco_car_nissan_370z_nismo.png";
		public static string shop_decoration_deco_car_nissan_gtr_nismo { get; set; } = "shop/shop_decoration_deco_car_nissan_gtr_nismo.png";
		public static string shop_decoration_deco_car_nissan_skyline_gtr { get; set; } = "shop/shop_decoration_deco_car_nissan_skyline_gtr.png";
		public static string shop_decoration_deco_car_porsche_718_cayman { get; set; } = "shop/shop_decoration_deco_car_porsche_718_cayman.png";
		public static string shop_decoration_deco_car_porsche_911_gts { get; set; } = "shop/shop_decoration_deco_car_porsche_911_gts.png";
		public static string shop_decoration_deco_car_porsche_carrera_gt { get; set; } = "shop/shop_decoration_deco_car_porsche_carrera_gt.png";
		public static string shop_decoration_deco_car_subaru_brz { get; set; } = "shop/shop_decoration_deco_car_subaru_brz.png";
		public static string shop_decoration_deco_car_subaru_wrx_sti { get; set; } = "shop/shop_decoration_deco_car_subaru_wrx_sti.png";
		public static string shop_decoration_deco_car_volkswagen_beetle { get; set; } = "shop/shop_decoration_deco_car_volkswagen_beetle.png";
		public static string shop_decoration_deco_car_volkswagen_gti_clubsport { get; set; } = "shop/shop_decoration_deco_car_volkswagen_gti_clubsport.png";
		public static string shop_decoration_deco_car_volkswagen_xl_sportconcept { get; set; } = "shop/shop_decoration_deco_car_volkswagen_xl_sportconcept.png";
		/// <summary>
		/// After the deco_car_ series the decoration list goes back to single-word or
		/// underscore-joined item names. Entries such as diner and retrodiner, or gasstation,
		/// gasstationb and retrogasstation, are all independent paths. Similar names do not share a
		/// file.
		/// </summary>
		public static string shop_decoration_diner { get; set; } = "shop/shop_decoration_diner.png";
		public static string shop_decoration_dodgebillboard { get; set; } = "shop/shop_decoration_dodgebillboard.png";
		public static string shop_decoration_dodgemusueum { get; set; } = "shop/shop_decoration_dodgemusueum.png";
		public static string shop_decoration_dodgestatue { get; set; } = "shop/shop_decoration_dodgestatue.png";
		public static string shop_decoration_dodgetheater { get; set; } = "shop/shop_decoration_dodgetheater.png";
		public static string shop_decoration_dodge_dart_gt { get; set; } = "shop/shop_decoration_dodge_dart_gt.png";
		public static string shop_decoration_donotentersign { get; set; } = "shop/shop_decoration_donotentersign.png";
		public static string shop_decoration_driveintheatre { get; set; } = "shop/shop_decoration_driveintheatre.png";
		public static string shop_decoration_drivethru_resto { get; set; } = "shop/shop_decoration_drivethru_resto.png";
		public static string shop_decoration_drivingschool { get; set; } = "shop/shop_decoration_drivingschool.png";
		public static string shop_decoration_drivingtestcourse { get; set; } = "shop/shop_decoration_drivingtestcourse.png";
		public static string shop_decoration_enginetesting { get; set; } = "shop/shop_decoration_enginetesting.png";
		public static string shop_decoration_eventguardrail { get; set; } = "shop/shop_decoration_eventguardrail.png";
		public static string shop_decoration_exotic_palmtree { get; set; } = "shop/shop_decoration_exotic_palmtree.png";
		public static string shop_decoration_ferrari_488_gtb { get; set; } = "shop/shop_decoration_ferrari_488_gtb.png";
		public static string shop_decoration_firestation { get; set; } = "shop/shop_decoration_firestation.png";
		public static string shop_decoration_flowerpowerbeetle { get; set; } = "shop/shop_decoration_flowerpowerbeetle.png";
		public static string shop_decoration_fordparkplant { get; set; } = "shop/shop_decoration_fordparkplant.png";
		public static string shop_decoration_fordrotunda { get; set; } = "shop/shop_decoration_fordrotunda.png";
		public static string shop_decoration_fordshelby_brick_showroom { get; set; } = "shop/shop_decoration_fordshelby_brick_showroom.png";
		public static string shop_decoration_fordshelby_cement_showroom { get; set; } = "shop/shop_decoration_fordshelby_cement_showroom.png";
		public static string shop_decoration_fordshelby_neon_showroom { get; set; } = "shop/shop_decoration_fordshelby_neon_showroom.png";
		public static string shop_decoration_fordtheater { get; set; } = "shop/shop_decoration_fordtheater.png";
		public static string shop_decoration_fordvendingmachine { get; set; } = "shop/shop_decoration_fordvendingmachine.png";
		public static string shop_decoration_ford_fiesta_st { get; set; } = "shop/shop_decoration_ford_fiesta_st.png";
		public static string shop_decoration_ford_shelbygt_350 { get; set; } = "shop/shop_decoration_ford_shelbygt_350.png";
		public static string shop_decoration_fuelbarrel { get; set; } = "shop/shop_decoration_fuelbarrel.png";
		public static string shop_decoration_fuelstation { get; set; } = "shop/shop_decoration_fuelstation.png";
		/// <summary>
		/// The futurcity entries are numbered 1 to 3 without zero padding and with an underscore
		/// before the digit. This differs from the two-digit, no-underscore numbering of the race
		/// path pieces further down, so shop_decoration_futurcity_1 exists but
		/// shop_decoration_futurcity01 does not.
		/// </summary>
		public static string shop_decoration_futurcity_1 { get; set; } = "shop/shop_decoration_futurcity_1.png";
		public static string shop_decoration_futurcity_2 { get; set; } = "shop/shop_decoration_futurcity_2.png";
		public static string shop_decoration_futurcity_3 { get; set; } = "shop/shop_decoration_futurcity_3.png";
		public static string shop_decoration_ixtarexmontrealstudio { get; set; } = "shop/shop_decoration_ixtarexmontrealstudio.png";
		/// <summary>
		/// gasstation and gasstationb differ only by the trailing letter. The b is part of the file
		/// name and is not a separate variant flag, so nothing derives one path from the other.
		/// </summary>
		public static string shop_decoration_gasstation { get; set; } = "shop/shop_decoration_gasstation.png";
		public static string shop_decoration_gasstationb { get; set; } = "shop/shop_decoration_gasstationb.png";
		public static string shop_decoration_generalstore { get; set; } = "shop/shop_decoration_generalstore.png";
		public static string shop_decoration_germanflag { get; set; } = "shop/shop_decoration_germanflag.png";
		public static string shop_decoration_ginger_palmtree { get; set; } = "shop/shop_decoration_ginger_palmtree.png";
		public static string shop_decoration_globelightpole { get; set; } = "shop/shop_decoration_globelightpole.png";
		public static string shop_decoration_goldmine { get; set; } = "shop/shop_decoration_goldmine.png";
		public static string shop_decoration_grass { get; set; } = "shop/shop_decoration_grass.png";
		public static string shop_decoration_grassrocks { get; set; } = "shop/shop_decoration_grassrocks.png";
		public static string shop_decoration_hippietrailer { get; set; } = "shop/shop_decoration_hippietrailer.png";
		public static string shop_decoration_industrialarcstation { get; set; } = "shop/shop_decoration_industrialarcstation.png";
		public static string shop_decoration_industrialmusueum { get; set; } = "shop/shop_decoration_industrialmusueum.png";
		public static string shop_decoration_industrialpavillon { get; set; } = "shop/shop_decoration_industrialpavillon.png";
		public static string shop_decoration_industrialrobotics { get; set; } = "shop/shop_decoration_industrialrobotics.png";
		public static string shop_decoration_italianflag { get; set; } = "shop/shop_decoration_italianflag.png";
		public static string shop_decoration_japaneseflag { get; set; } = "shop/shop_decoration_japaneseflag.png";
		public static string shop_decoration_japaneseshrine { get; set; } = "shop/shop_decoration_japaneseshrine.png";
		public static string shop_decoration_kidscarride { get; set; } = "shop/shop_decoration_kidscarride.png";
		public static string shop_decoration_lamborghinilogostand { get; set; } = "shop/shop_decoration_lamborghinilogostand.png";
		public static string shop_decoration_largehorsestable { get; set; } = "shop/shop_decoration_largehorsestable.png";
		public static string shop_decoration_largetrafficbarrier { get; set; } = "shop/shop_decoration_largetrafficbarrier.png";
		public static string shop_decoration_mclaren_p1_2016 { get; set; } = "shop/shop_decoration_mclaren_p1_2016.png";
		public static string shop_decoration_mclaren_showroom { get; set; } = "shop/shop_decoration_mclaren_showroom.png";
		public static string shop_decoration_metalfence { get; set; } = "shop/shop_decoration_metalfence.png";
		public static string shop_decoration_mitsubishilancer_showroom { get; set; } = "shop/shop_decoration_mitsubishilancer_showroom.png";
		public static string shop_decoration_mitsubishilogostand { get; set; } = "shop/shop_decoration_mitsubishilogostand.png";
		public static string shop_decoration_mitsubishi_lancer_evo { get; set; } = "shop/shop_decoration_mitsubishi_lancer_evo.png";
		public static string shop_decoration_movietheatre { get; set; } = "shop/shop_decoration_movietheatre.png";
		public static string shop_decoration_naturefuture { get; set; } = "shop/shop_decoration_naturefuture.png";
		public static string shop_decoration_nightclub { get; set; } = "shop/shop_decoration_nightclub.png";
		public static string shop_decoration_nissan_skyline_gtr { get; set; } = "shop/shop_decoration_nissan_skyline_gtr.png";
		public static string shop_decoration_nurburgring { get; set; } = "shop/shop_decoration_nurburgring.png";
		public static string shop_decoration_outdoorfestival { get; set; } = "shop/shop_decoration_outdoorfestival.png";
		public static string shop_decoration_outdoortent { get; set; } = "shop/shop_decoration_outdoortent.png";
		public static string shop_decoration_parkingbuilding { get; set; } = "shop/shop_decoration_parkingbuilding.png";
		public static string shop_decoration_paytoll { get; set; } = "shop/shop_decoration_paytoll.png";
		public static string shop_decoration_pitstop { get; set; } = "shop/shop_decoration_pitstop.png";
		public static string shop_decoration_policebarrier { get; set; } = "shop/shop_decoration_policebarrier.png";
		public static string shop_decoration_policestation { get; set; } = "shop/shop_decoration_policestation.png";
		public static string shop_decoration_porschelogostand { get; set; } = "shop/shop_decoration_porschelogostand.png";
		public static string shop_decoration_porsche_911_gts { get; set; } = "shop/shop_decoration_porsche_911_gts.png";
		public static string shop_decoration_racingguardrail { get; set; } = "shop/shop_decoration_racingguardrail.png";
		public static string shop_decoration_racingstand { get; set; } = "shop/shop_decoration_racingstand.png";
		public static string shop_decoration_racingtiresbarrier { get; set; } = "shop/shop_decoration_racingtiresbarrier.png";
		/// <summary>
		/// The residential buildings are told apart by a trailing letter a, b or c joined straight
		/// onto the name with no underscore. Asking for a d variant would find no property.
		/// </summary>
		public static string shop_decoration_residentialbuildinga { get; set; } = "shop/shop_decoration_residentialbuildinga.png";
		public static string shop_decoration_residentialbuildingb { get; set; } = "shop/shop_decoration_residentialbuildingb.png";
		public static string shop_decoration_residentialbuildingc { get; set; } = "shop/shop_decoration_residentialbuildingc.png";
		public static string shop_decoration_retrobarbershop { get; set; } = "shop/shop_decoration_retrobarbershop.png";
		public static string shop_decoration_retrodiner { get; set; } = "shop/shop_decoration_retrodiner.png";
		public static string shop_decoration_retrogasstation { get; set; } = "shop/shop_decoration_retrogasstation.png";
		public static string shop_decoration_roadblock_sign { get; set; } = "shop/shop_decoration_roadblock_sign.png";
		public static string shop_decoration_rockmusicshop { get; set; } = "shop/shop_decoration_rockmusicshop.png";
		public static string shop_decoration_royal_palmtree { get; set; } = "shop/shop_decoration_royal_palmtree.png";
		public static string shop_decoration_safetybarrel { get; set; } = "shop/shop_decoration_safetybarrel.png";
		public static string shop_decoration_safetytesting { get; set; } = "shop/shop_decoration_safetytesting.png";
		public static string shop_decoration_saloon { get; set; } = "shop/shop_decoration_saloon.png";
		public static string shop_decoration_singlefence { get; set; } = "shop/shop_decoration_singlefence.png";
		public static string shop_decoration_skiresort { get; set; } = "shop/shop_decoration_skiresort.png";
		public static string shop_decoration_sky_sculpture { get; set; } = "shop/shop_decoration_sky_sculpture.png";
		public static string shop_decoration_slantedtunnel { get; set; } = "shop/shop_decoration_slantedtunnel.png";
		public static string shop_decoration_smalltrafficbarrier { get; set; } = "shop/shop_decoration_smalltrafficbarrier.png";
		public static string shop_decoration_snowpinetree { get; set; } = "shop/shop_decoration_snowpinetree.png";
		public static string shop_decoration_snowrock { get; set; } = "shop/shop_decoration_snowrock.png";
		public static string shop_decoration_solarlightpole { get; set; } = "shop/shop_decoration_solarlightpole.png";
		public static string shop_decoration_solarpanel { get; set; } = "shop/shop_decoration_solarpanel.png";
		/// <summary>
		/// The speedcontrol entries form their own run inside the decorations. The solodeco items
		/// are numbered 1 to 3 with no padding, and the trophy items are named by material (bronze,
		/// gold, iron, silver) and listed alphabetically, not in any ranking order.
		/// </summary>
		public static string shop_decoration_speedcontrol_solodeco1 { get; set; } = "shop/shop_decoration_speedcontrol_solodeco1.png";
		public static string shop_decoration_speedcontrol_solodeco2 { get; set; } = "shop/shop_decoration_speedcontrol_solodeco2.png";
		public static string shop_decoration_speedcontrol_solodeco3 { get; set; } = "shop/shop_decoration_speedcontrol_solodeco3.png";
		/// <summary>
		/// The trophy entries keep their material words in alphabetical order. Any ordering by rank
		/// has to come from code that reads these properties, because this class holds only names
		/// and paths.
		/// </summary>
		public static string shop_decoration_speedcontrol_trophybronze { get; set; } = "shop/shop_decoration_speedcontrol_trophybronze.png";
		public static string shop_decoration_speedcontrol_trophygold { get; set; } = "shop/shop_decoration_speedcontrol_trophygold.png";
		public static string shop_decoration_speedcontrol_trophyiron { get; set; } = "shop/shop_decoration_speedcontrol_trophyiron.png";
		public static string shop_decoration_speedcontrol_trophysilver { get; set; } = "shop/shop_decoration_speedcontrol_trophysilver.png";
		public static string shop_decoration_speedsign { get; set; } = "shop/shop_decoration_speedsign.png";
		public static string shop_decoration_sportsclub { get; set; } = "shop/shop_decoration_sportsclub.png";
		public static string shop_decoration_stallionstatue { get; set; } = "shop/shop_decoration_stallionstatue.png";
		public static string shop_decoration_startpointboard { get; set; } = "shop/shop_decoration_startpointboard.png";
		public static string shop_decoration_stopsign { get; set; } = "shop/shop_decoration_stopsign.png";
		public static string shop_decoration_streetsign { get; set; } = "shop/shop_decoration_streetsign.png";
		public static string shop_decoration_theater { get; set; } = "shop/shop_decoration_theater.png";
		public static string shop_decoration_tippedflags { get; set; } = "shop/shop_decoration_tippedflags.png";
		public static string shop_decoration_tiredeco { get; set; } = "shop/shop_decoration_tiredeco.png";
		public static string shop_decoration_tirerack { get; set; } = "shop/shop_decoration_tirerack.png";
		public static string shop_decoration_trafficcone { get; set; } = "shop/shop_decoration_trafficcone.png";
		public static string shop_decoration_trafficlight { get; set; } = "shop/shop_decoration_trafficlight.png";
		public static string shop_decoration_tropical_palmtree { get; set; } = "shop/shop_decoration_tropical_palmtree.png";
		public static string shop_decoration_tunnel { get; set; } = "shop/shop_decoration_tunnel.png";
		public static string shop_decoration_victorypodium { get; set; } = "shop/shop_decoration_victorypodium.png";
		public static string shop_decoration_volkswagenlogostand { get; set; } = "shop/shop_decoration_volkswagenlogostand.png";
		public static string shop_decoration_washer { get; set; } = "shop/shop_decoration_washer.png";
		public static string shop_decoration_waterbarrels { get; set; } = "shop/shop_decoration_waterbarrels.png";
		public static string shop_decoration_wavy_sculpture { get; set; } = "shop/shop_decoration_wavy_sculpture.png";
		public static string shop_decoration_windfarm { get; set; } = "shop/shop_decoration_windfarm.png";
		public static string shop_decoration_windtunnel { get; set; } = "shop/shop_decoration_windtunnel.png";
		public static string shop_decoration_windturbines { get; set; } = "shop/shop_decoration_windturbines.png";
		/// <summary>
		/// shop_event_calendar is a different property from shop_menu_calendar below. The two point
		/// at different files even though both names end in calendar.
		/// </summary>
		public static string shop_event_calendar { get; set; } = "shop/shop_event_calendar.png";
		public static string shop_factory_bakery { get; set; } = "shop/shop_factory_bakery.png";
		/// <summary>
		/// The shop_menu_ entries run from achievement to trading_ai, plus blueprint_shop near the
		/// top of the class. Each is a plain path like the rest, and this class attaches no menu
		/// behaviour to them.
		/// </summary>
		public static string shop_menu_achievement { get; set; } = "shop/shop_menu_achievement.png";
		public static string shop_menu_calendar { get; set; } = "shop/shop_menu_calendar.png";
		public static string shop_menu_collections { get; set; } = "shop/shop_menu_collections.png";
		public static string shop_menu_crew_competition { get; set; } = "shop/shop_menu_crew_competition.png";
		public static string shop_menu_crew_mail { get; set; } = "shop/shop_menu_crew_mail.png";
		public static string shop_menu_events { get; set; } = "shop/shop_menu_events.png";
		public static string shop_menu_goals { get; set; } = "shop/shop_menu_goals.png";
		/// <summary>
		/// The league entries are told apart by the trailing cp1 and cp2. Those suffixes are copied
		/// verbatim from the file names and are not built from a number at runtime here.
		/// </summary>
		public static string shop_menu_league_cp1 { get; set; } = "shop/shop_menu_league_cp1.png";
		public static string shop_menu_league_cp2 { get; set; } = "shop/shop_menu_league_cp2.png";
		public static string shop_menu_lobby { get; set; } = "shop/shop_menu_lobby.png";
		public static string shop_menu_magazine { get; set; } = "shop/shop_menu_magazine.png";
		public static string shop_menu_meetups { get; set; } = "shop/shop_menu_meetups.png";
		public static string shop_menu_player_mail { get; set; } = "shop/shop_menu_player_mail.png";
		public static string shop_menu_race_crew { get; set; } = "shop/shop_menu_race_crew.png";
		public static string shop_menu_racing { get; set; } = "shop/shop_menu_racing.png";
		public static string shop_menu_showroom { get; set; } = "shop/shop_menu_showroom.png";
		public static string shop_menu_tiregate { get; set; } = "shop/shop_menu_tiregate.png";
		public static string shop_menu_trading { get; set; } = "shop/shop_menu_trading.png";
		/// <summary>
		/// trading_ai is its own file next to trading. The _ai suffix does not select a mode inside
		/// this class; it is simply part of a second path.
		/// </summary>
		public static string shop_menu_trading_ai { get; set; } = "shop/shop_menu_trading_ai.png";
		/// <summary>
		/// The obstruction entries are a separate group word from decoration.
		/// shop_obstruction_gasstation and shop_decoration_gasstation are different properties with
		/// different paths, even though their item word is the same.
		/// </summary>
		public static string shop_obstruction_gasstation { get; set; } = "shop/shop_obstruction_gasstation.png";
		public static string shop_obstruction_oldwell { get; set; } = "shop/shop_obstruction_oldwell.png";
		public static string shop_obstruction_planewreck { get; set; } = "shop/shop_obstruction_planewreck.png";
		/// <summary>
		/// The race curve pieces are numbered 01 to 12 with two-digit zero padding and no
		/// separator. For example, the seventh is shop_path_racecurve07, mapping to
		/// "shop/shop_path_racecurve07.png". An unpadded racecurve7 names no property.
		/// </summary>
		public static string shop_path_racecurve01 { get; set; } = "shop/shop_path_racecurve01.png";
		public static string shop_path_racecurve02 { get; set; } = "shop/shop_path_racecurve02.png";
		public static string shop_path_racecurve03 { get; set; } = "shop/shop_path_racecurve03.png";
		public static string shop_path_racecurve04 { get; set; } = "shop/shop_path_racecurve04.png";
		public static string shop_path_racecurve05 { get; set; } = "shop/shop_path_racecurve05.png";
		public static string shop_path_racecurve06 { get; set; } = "shop/shop_path_racecurve06.png";
		public static string shop_path_racecurve07 { get; set; } = "shop/shop_path_racecurve07.png";
		public static string shop_path_racecurve08 { get; set; } = "shop/shop_path_racecurve08.png";
		public static string shop_path_racecurve09 { get; set; } = "shop/shop_path_racecurve09.png";
		public static string shop_path_racecurve10 { get; set; } = "shop/shop_path_racecurve10.png";
		public static string shop_path_racecurve11 { get; set; } = "shop/shop_path_racecurve11.png";
		public static string shop_path_racecurve12 { get; set; } = "shop/shop_path_racecurve12.png";
		/// <summary>
		/// The racedeco pieces follow the same two-digit scheme, 01 to 06. The numbering restarts
		/// at 01 for each piece type, so racedeco01 and racecurve01 are unrelated files.
		/// </summary>
		public static string shop_path_racedeco01 { get; set; } = "shop/shop_path_racedeco01.png";
		public static string shop_path_racedeco02 { get; set; } = "shop/shop_path_racedeco02.png";
		public static string shop_path_racedeco03 { get; set; } = "shop/shop_path_racedeco03.png";
		public static string shop_path_racedeco04 { get; set; } = "shop/shop_path_racedeco04.png";
		public static string shop_path_racedeco05 { get; set; } = "shop/shop_path_racedeco05.png";
		public static string shop_path_racedeco06 { get; set; } = "shop/shop_path_racedeco06.png";
		/// <summary>
		/// The junction pieces run 01 to 04 with the same padding. Each number is a separate, fixed
		/// path; none is computed from another here.
		/// </summary>
		public static string shop_path_racejunction01 { get; set; } = "shop/shop_path_racejunction01.png";
		public static string shop_path_racejunction02 { get; set; } = "shop/shop_path_racejunction02.png";
		public static string shop_path_racejunction03 { get; set; } = "shop/shop_path_racejunction03.png";
		public static string shop_path_racejunction04 { get; set; } = "shop/shop_path_racejunction04.png";
		/// <summary>
		/// The straight track pieces also run 01 to 04. Together with the curve, decoration and
		/// junction runs they make up the whole shop_path_ group, and all of them share the
		/// two-digit scheme.
		/// </summary>
		public static string shop_path_racetrack01 { get; set; } = "shop/shop_path_racetrack01.png";
		public static string shop_path_racetrack02 { get; set; } = "shop/shop_path_racetrack02.png";
		public static string shop_path_racetrack03 { get; set; } = "shop/shop_path_racetrack03.png";
		public static string shop_path_racetrack04 { get; set; } = "shop/shop_path_racetrack04.png";
		/// <summary>
		/// The three service entries differ only in their final word: classic, competitive or
		/// street. The shared shop_service_autoservice_ prefix is repeated in full in each file
		/// name.
		/// </summary>
		public static string shop_service_autoservice_classic { get; set; } = "shop/shop_service_autoservice_classic.png";
		public static string shop_service_autoservice_competitive { get; set; } = "shop/shop_service_autoservice_competitive.png";
		public static string shop_service_autoservice_street { get; set; } = "shop/shop_service_autoservice_street.png";
		/// <summary>
		/// shop_special_showroom is the only entry in its shop_special_ group. It is a separate
		/// file from shop_menu_showroom, even though both names end in showroom.
		/// </summary>
		public static string shop_special_showroom { get; set; } = "shop/shop_special_showroom.png";
		/// <summary>
		/// The two storage entries repeat the word storage in both the group part and the item
		/// part, as in shop_storage_products_storage. That full doubled form is the file name, so
		/// it cannot be shortened to shop_storage_products.
		/// </summary>
		public static string shop_storage_products_storage { get; set; } = "shop/shop_storage_products_storage.png";
		public static string shop_storage_rawmaterial_storage { get; set; } = "shop/shop_storage_rawmaterial_storage.png";
		/// <summary>
		/// The timedmodular group has this single entry. The group word is one unbroken token, not
		/// timed_modular, matching the file name exactly.
		/// </summary>
		public static string shop_timedmodular_boat_orders { get; set; } = "shop/shop_timedmodular_boat_orders.png";
		/// <summary>
		/// The shop_transformer_ entries mix two kinds of item word: ones naming a make, and
		/// generic ones such as control, cooling, cosmetics, driveworks, electrical, exterior,
		/// factory, interior, luxury, racing, rubber and tire. Only the make-named entries come
		/// with a _draggable twin.
		/// </summary>
		public static string shop_transformer_audi { get; set; } = "shop/shop_transformer_audi.png";
		/// <summary>
		/// A _draggable twin differs from its partner only by that suffix, in both the identifier
		/// and the file name. Appending _draggable to a generic transformer name such as
		/// shop_transformer_control gives a name with no property behind it, because none of the
		/// generic ones has a twin.
		/// </summary>
		public static string shop_transformer_audi_draggable { get; set; } = "shop/shop_transformer_audi_draggable.png";
		public static string shop_transformer_bmw { get; set; } = "shop/shop_transformer_bmw.png";
		public static string shop_transformer_bmw_draggable { get; set; } = "shop/shop_transformer_bmw_draggable.png";
		public static string shop_transformer_cadillac { get; set; } = "shop/shop_transformer_cadillac.png";
		public static string shop_transformer_cadillac_draggable { get; set; } = "shop/shop_transformer_cadillac_draggable.png";
		public static string shop_transformer_chevrolet { get; set; } = "shop/shop_transformer_chevrolet.png";
		public static string shop_transformer_chevrolet_draggable { get; set; } = "shop/shop_transformer_chevrolet_draggable.png";
		/// <summary>
		/// control is the first generic transformer word in the list, and it has no _draggable
		/// partner, unlike the entries on either side of it. The generic entries are interleaved
		/// alphabetically with the make-named ones, so their positions in the list do not separate
		/// the two kinds.
		/// </summary>
		public static string shop_transformer_control { get; set; } = "shop/shop_transformer_control.png";
		public static string shop_transformer_cooling { get; set; } = "shop/shop_transformer_cooling.png";
		public static string shop_transformer_cosmetics { get; set; } = "shop/shop_transformer_cosmetics.png";
		public static string shop_transformer_dodge { get; set; } = "shop/shop_transformer_dodge.png";
		public static string shop_transformer_dodge_draggable { get; set; } = "shop/shop_transformer_dodge_draggable.png";
		public static string shop_transformer_driveworks { get; set; } = "shop/shop_transformer_driveworks.png";
		public static string shop_transformer_electrical { get; set; } = "shop/shop_transformer_electrical.png";
		public static string shop_transformer_exterior { get; set; } = "shop/shop_transformer_exterior.png";
		public static string shop_transformer_factory { get; set; } = "shop/shop_transformer_factory.png";
		public static string shop_transformer_ferrari { get; set; } = "shop/shop_transformer_ferrari.png";
		public static string shop_transformer_ferrari_draggable { get; set; } = "shop/shop_transformer_ferrari_draggable.png";
		public static string shop_transformer_ford { get; set; } = "shop/shop_transformer_ford.png";
		public static string shop_transformer_ford_draggable { get; set; } = "shop/shop_transformer_ford_draggable.png";
		public static string shop_transformer_interior { get; set; } = "shop/shop_transformer_interior.png";
		public static string shop_transformer_jaguar { get; set; } = "shop/shop_transformer_jaguar.png";
		public static string shop_transformer_jaguar_draggable { get; set; } = "shop/shop_transformer_jaguar_draggable.png";
		public static string shop_transformer_koenigsegg { get; set; } = "shop/shop_transformer_koenigsegg.png";
		public static string shop_transformer_koenigsegg_draggable { get; set; } = "shop/shop_transformer_koenigsegg_draggable.png";
		public static string shop_transformer_lamborghini { get; set; } = "shop/shop_transformer_lamborghini.png";
		public static string shop_transformer_lamborghini_draggable { get; set; } = "shop/shop_transformer_lamborghini_draggable.png";
		public static string shop_transformer_luxury { get; set; } = "shop/shop_transformer_luxury.png";
		public static string shop_transformer_maserati { get; set; } = "shop/shop_transformer_maserati.png";
		public static string shop_transformer_maserati_draggable { get; set; } = "shop/shop_transformer_maserati_draggable.png";
		public static string shop_transformer_mazda { get; set; } = "shop/shop_transformer_mazda.png";
		public static string shop_transformer_mazda_draggable { get; set; } = "shop/shop_transformer_mazda_draggable.png";
		public static string shop_transformer_mclaren { get; set; } = "shop/shop_transformer_mclaren.png";
		public static string shop_transformer_mclaren_draggable { get; set; } = "shop/shop_transformer_mclaren_draggable.png";
		public static string shop_transformer_mercedes { get; set; } = "shop/shop_transformer_mercedes.png";
		public static string shop_transformer_mercedes_draggable { get; set; } = "shop/shop_transformer_mercedes_draggable.png";
		public static string shop_transformer_mitsubishi { get; set; } = "shop/shop_transformer_mitsubishi.png";
		public static string shop_transformer_mitsubishi_draggable { get; set; } = "shop/shop_transformer_mitsubishi_draggable.png";
		public static string shop_transformer_nissan { get; set; } = "shop/shop_transformer_nissan.png";
		public static string shop_transformer_nissan_draggable { get; set; } = "shop/shop_transformer_nissan_draggable.png";
		public static string shop_transformer_porsche { get; set; } = "shop/shop_transformer_porsche.png";
		public static string shop_transformer_porsche_draggable { get; set; } = "shop/shop_transformer_porsche_draggable.png";
		/// <summary>
		/// shop_transformer_racing is a separate path from the race path pieces and from the racing
		/// menu entry. The shared word racing does not connect these properties in any way.
		/// </summary>
		public static string shop_transformer_racing { get; set; } = "shop/shop_transformer_racing.png";
		public static string shop_transformer_rubber { get; set; } = "shop/shop_transformer_rubber.png";
		public static string shop_transformer_subaru { get; set; } = "shop/shop_transformer_subaru.png";
		public static string shop_transformer_subaru_draggable { get; set; } = "shop/shop_transformer_subaru_draggable.png";
		/// <summary>
		/// tire here and rubber a few lines above are two generic transformer entries with their
		/// own files. Neither has a _draggable twin.
		/// </summary>
		public static string shop_transformer_tire { get; set; } = "shop/shop_transformer_tire.png";
		public static string shop_transformer_toyota { get; set; } = "shop/shop_transformer_toyota.png";
		public static string shop_transformer_toyota_draggable { get; set; } = "shop/shop_transformer_toyota_draggable.png";
		public static string shop_transformer_volkswagen { get; set; } = "shop/shop_transformer_volkswagen.png";
		public static string shop_transformer_volkswagen_draggable { get; set; } = "shop/shop_transformer_volkswagen_draggable.png";
		/// <summary>
		/// The shop_upgrade_ group has this single entry. Its item word also appears in
		/// shop_decoration_ginger_palmtree, but the two are separate files under different group
		/// words.
		/// </summary>
		public static string shop_upgrade_ginger_palmtree { get; set; } = "shop/shop_upgrade_ginger_palmtree.png";
		/// <summary>
		/// The last few entries return to generic interface pieces without the shop_ prefix.
		/// submenu_bluesquare is not part of the numbered icon_submenu_ series, so a lookup by
		/// number would not reach it.
		/// </summary>
		public static string submenu_bluesquare { get; set; } = "shop/submenu_bluesquare.png";
		/// <summary>
		/// This is the only identifier here with capital letters. The literal keeps the uppercase
		/// ON, and on file systems that treat case as significant the file on disk must be spelled
		/// the same way for the path to resolve.
		/// </summary>
		public static string tab_button_ON { get; set; } = "shop/tab_button_ON.png";
		/// <summary>
		/// Like every entry above it, this path is only a string. Nothing here checks that the file
		/// exists, so a missing file is noticed only by the code that loads it.
		/// </summary>
		public static string triangle { get; set; } = "shop/triangle.png";
    }
}
