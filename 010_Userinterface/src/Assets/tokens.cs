/*
 * Maps each token image to a relative path under the tokens/ folder, one public static string
 * property per file, with each value written as tokens/ plus the file name plus .png. The class
 * holds no instance data, so the paths are read through the type name. Each property has a public
 * setter, so any code can swap one image for every reader in the process, and the change lasts
 * until something assigns again. Property names follow the file names, so the identifier usually
 * leads straight to the file. They differ where the file name holds a character an identifier
 * cannot.
 */
namespace UserInterface.Assets
{
    public class tokens
    {
        /// <summary>
        /// Empty, and C# does not allow static members to be reached through an instance, so
        /// constructing tokens gives access to none of the paths; write tokens.token_glass, not new
        /// tokens().token_glass.
        /// </summary>
        public tokens()
        {
        }
		
		/// <summary>
		/// Initializer values are the defaults and are in place before any property is first read.
		/// A later set replaces the value for every reader without any check, so an assigned null
		/// reaches every caller that reads the property.
		/// </summary>
		public static string token_adhesive { get; set; } = "tokens/token_adhesive.png";
		/// <summary>
		/// This path and token_event_tools_randomreward further down both end in _randomreward but
		/// name separate files; nothing groups them, so code that needs every random-reward image
		/// must name each one.
		/// </summary>
		public static string token_advancement_speedcontrol_randomreward { get; set; } = "tokens/token_advancement_speedcontrol_randomreward.png";
		/// <summary>
		/// For most entries, removing the leading tokens/ and trailing .png from the value gives
		/// back the identifier, e.g. tokens/token_airconditioning.png gives token_airconditioning;
		/// the hyphenated entries in the token_carbp_ run are exceptions.
		/// </summary>
		public static string token_airconditioning { get; set; } = "tokens/token_airconditioning.png";
		public static string token_allseasontire { get; set; } = "tokens/token_allseasontire.png";
		public static string token_aluminium { get; set; } = "tokens/token_aluminium.png";
		public static string token_animals_fuse { get; set; } = "tokens/token_animals_fuse.png";
		public static string token_animals_steel_balls { get; set; } = "tokens/token_animals_steel_balls.png";
		public static string token_antifreeze { get; set; } = "tokens/token_antifreeze.png";
		public static string token_axle { get; set; } = "tokens/token_axle.png";
		public static string token_battery { get; set; } = "tokens/token_battery.png";
		/// <summary>
		/// token_battery and token_batteryset share a prefix but are distinct files, as are
		/// token_glass and token_glassmold and token_laminate and token_laminatepanel; matching by
		/// prefix would catch both of each pair.
		/// </summary>
		public static string token_batteryset { get; set; } = "tokens/token_batteryset.png";
		public static string token_bearing { get; set; } = "tokens/token_bearing.png";
		public static string token_blockmold { get; set; } = "tokens/token_blockmold.png";
		public static string token_boatorder { get; set; } = "tokens/token_boatorder.png";
		public static string token_bodyframe { get; set; } = "tokens/token_bodyframe.png";
		public static string token_bonnet { get; set; } = "tokens/token_bonnet.png";
		public static string token_bumper { get; set; } = "tokens/token_bumper.png";
		public static string token_carbonfiber { get; set; } = "tokens/token_carbonfiber.png";
		/// <summary>
		/// The token_carbp_ run starts here and ends just before token_carscore_amp_, one path per
		/// suffix after token_carbp_. There is no lookup by suffix, so code starting from one must
		/// either name the property or rebuild the string as tokens/token_carbp_ plus suffix plus
		/// .png. The hyphenated entries below break that rebuild.
		/// </summary>
		public static string token_carbp_bmw_2002 { get; set; } = "tokens/token_carbp_bmw_2002.png";
		public static string token_carbp_bmw_507 { get; set; } = "tokens/token_carbp_bmw_507.png";
		public static string token_carbp_bmw_m1 { get; set; } = "tokens/token_carbp_bmw_m1.png";
		public static string token_carbp_bmw_m2_f22 { get; set; } = "tokens/token_carbp_bmw_m2_f22.png";
		public static string token_carbp_bmw_m4_gts_f82 { get; set; } = "tokens/token_carbp_bmw_m4_gts_f82.png";
		public static string token_carbp_bmw_z4_lci_e89 { get; set; } = "tokens/token_carbp_bmw_z4_lci_e89.png";
		public static string token_carbp_cadillac_deville { get; set; } = "tokens/token_carbp_cadillac_deville.png";
		public static string token_carbp_cadillac_eldorado_biarritz { get; set; } = "tokens/token_carbp_cadillac_eldorado_biarritz.png";
		public static string token_carbp_cadillac_xts { get; set; } = "tokens/token_carbp_cadillac_xts.png";
		public static string token_carbp_chevrolet_camaro_copo_mkvi { get; set; } = "tokens/token_carbp_chevrolet_camaro_copo_mkvi.png";
		public static string token_carbp_chevrolet_camaro_ss { get; set; } = "tokens/token_carbp_chevrolet_camaro_ss.png";
		public static string token_carbp_chevrolet_chevelle_ss_454_hardtop_coupe { get; set; } = "tokens/token_carbp_chevrolet_chevelle_ss_454_hardtop_coupe.png";
		public static string token_carbp_chevrolet_corvette_grand_sport { get; set; } = "tokens/token_carbp_chevrolet_corvette_grand_sport.png";
		public static string token_carbp_chevrolet_corvette_sting_ray_coupe { get; set; } = "tokens/token_carbp_chevrolet_corvette_sting_ray_coupe.png";
		public static string token_carbp_koenigsegg_ccxr { get; set; } = "tokens/token_carbp_koenigsegg_ccxr.png";
		public static string token_carbp_lamborghini_centenario { get; set; } = "tokens/token_carbp_lamborghini_centenario.png";
		public static string token_carbp_lamborghini_diablo_sv_coupe { get; set; } = "tokens/token_carbp_lamborghini_diablo_sv_coupe.png";
		public static string token_carbp_lamborghini_estoque_spyder { get; set; } = "tokens/token_carbp_lamborghini_estoque_spyder.png";
		public static string token_carbp_lamborghini_huracan { get; set; } = "tokens/token_carbp_lamborghini_huracan.png";
		public static string token_carbp_lamborghini_miura { get; set; } = "tokens/token_carbp_lamborghini_miura.png";
		public static string token_carbp_maserati_ghibli_ss_coupe { get; set; } = "tokens/token_carbp_maserati_ghibli_ss_coupe.png";
		public static string token_carbp_maserati_granturismo_special_edition { get; set; } = "tokens/token_carbp_maserati_granturismo_special_edition.png";
		public static string token_carbp_maserati_mc12 { get; set; } = "tokens/token_carbp_maserati_mc12.png";
		public static string token_carbp_maserati_quattroporte { get; set; } = "tokens/token_carbp_maserati_quattroporte.png";
		public static string token_carbp_mazda_3_sport_gt { get; set; } = "tokens/token_carbp_mazda_3_sport_gt.png";
		/// <summary>
		/// The identifier ends in rx_7 while the file name ends in rx-7, because a hyphen cannot
		/// appear in a C# identifier. Rebuilding the path from the identifier alone would end in
		/// rx_7.png and miss the file, which ends in rx-7.png.
		/// </summary>
		public static string token_carbp_mazda_rx_7 { get; set; } = "tokens/token_carbp_mazda_rx-7.png";
		/// <summary>
		/// Same underscore-for-hyphen difference as the entry above, here rx_8 in the identifier
		/// against rx-8 in the file name.
		/// </summary>
		public static string token_carbp_mazda_rx_8 { get; set; } = "tokens/token_carbp_mazda_rx-8.png";
		public static string token_carbp_mclaren_720s { get; set; } = "tokens/token_carbp_mclaren_720s.png";
		public static string token_carbp_mclaren_p1 { get; set; } = "tokens/token_carbp_mclaren_p1.png";
		public static string token_carbp_mitsubishi_eclipse { get; set; } = "tokens/token_carbp_mitsubishi_eclipse.png";
		public static string token_carbp_mitsubishi_lancer_evolution { get; set; } = "tokens/token_carbp_mitsubishi_lancer_evolution.png";
		public static string token_carbp_mitsubishi_lancer_evolution_vii { get; set; } = "tokens/token_carbp_mitsubishi_lancer_evolution_vii.png";
		public static string token_carbp_mitsubishi_lancer_mr_fq_400_evolution_viii_ct9a { get; set; } = "tokens/token_carbp_mitsubishi_lancer_mr_fq_400_evolution_viii_ct9a.png";
		public static string token_carbp_nissan_370z { get; set; } = "tokens/token_carbp_nissan_370z.png";
		public static string token_carbp_nissan_altima { get; set; } = "tokens/token_carbp_nissan_altima.png";
		public static string token_carbp_nissan_gtr_nismo { get; set; } = "tokens/token_carbp_nissan_gtr_nismo.png";
		public static string token_carbp_nissan_maxima { get; set; } = "tokens/token_carbp_nissan_maxima.png";
		public static string token_carbp_nissan_sentra_sr_turbo { get; set; } = "tokens/token_carbp_nissan_sentra_sr_turbo.png";
		public static string token_carbp_nissan_silvia_spec_r_s15 { get; set; } = "tokens/token_carbp_nissan_silvia_spec_r_s15.png";
		public static string token_carbp_nissan_skyline_72 { get; set; } = "tokens/token_carbp_nissan_skyline_72.png";
		public static string token_carbp_nissan_skyline_r32 { get; set; } = "tokens/token_carbp_nissan_skyline_r32.png";
		public static string token_carbp_porsche_718_cayman { get; set; } = "tokens/token_carbp_porsche_718_cayman.png";
		public static string token_carbp_porsche_911_gts_coupe { get; set; } = "tokens/token_carbp_porsche_911_gts_coupe.png";
		public static string token_carbp_porsche_959 { get; set; } = "tokens/token_carbp_porsche_959.png";
		public static string token_carbp_subaru_brz_zc6 { get; set; } = "tokens/token_carbp_subaru_brz_zc6.png";
		public static string token_carbp_subaru_legacy { get; set; } = "tokens/token_carbp_subaru_legacy.png";
		public static string token_carbp_subaru_wrx_sti { get; set; } = "tokens/token_carbp_subaru_wrx_sti.png";
		public static string token_carbp_volkswagen_beetle { get; set; } = "tokens/token_carbp_volkswagen_beetle.png";
		public static string token_carbp_volkswagen_golf_gti_clubsport { get; set; } = "tokens/token_carbp_volkswagen_golf_gti_clubsport.png";
		public static string token_carbp_volkswagen_jetta { get; set; } = "tokens/token_carbp_volkswagen_jetta.png";
		public static string token_carbp_volkswagen_scirocco_16v { get; set; } = "tokens/token_carbp_volkswagen_scirocco_16v.png";
		public static string token_carbp_volkswagen_w12 { get; set; } = "tokens/token_carbp_volkswagen_w12.png";
		public static string token_carbp_volkswagen_xl_sport_concept { get; set; } = "tokens/token_carbp_volkswagen_xl_sport_concept.png";
		/// <summary>
		/// The token_carscore_amp_ run starts here. Unlike the token_carbp_ run, each suffix is a
		/// single word, and several of those words start no token_carbp_ entry, so code pairing the
		/// two runs by that first word must allow for a missing match.
		/// </summary>
		public static string token_carscore_amp_bmw { get; set; } = "tokens/token_carscore_amp_bmw.png";
		public static string token_carscore_amp_cadillac { get; set; } = "tokens/token_carscore_amp_cadillac.png";
		public static string token_carscore_amp_chevrolet { get; set; } = "tokens/token_carscore_amp_chevrolet.png";
		public static string token_carscore_amp_chrysler { get; set; } = "tokens/token_carscore_amp_chrysler.png";
		public static string token_carscore_amp_dodge { get; set; } = "tokens/token_carscore_amp_dodge.png";
		public static string token_carscore_amp_ferrari { get; set; } = "tokens/token_carscore_amp_ferrari.png";
		public static string token_carscore_amp_ford { get; set; } = "tokens/token_carscore_amp_ford.png";
		public static string token_carscore_amp_jaguar { get; set; } = "tokens/token_carscore_amp_jaguar.png";
		public static string token_carscore_amp_koenigsegg { get; set; } = "tokens/token_carscore_amp_koenigsegg.png";
		public static string token_carscore_amp_lamborghini { get; set; } = "tokens/token_carscore_amp_lamborghini.png";
		public static string token_carscore_amp_maserati { get; set; } = "tokens/token_carscore_amp_maserati.png";
		public static string token_carscore_amp_mazda { get; set; } = "tokens/token_carscore_amp_mazda.png";
		public static string token_carscore_amp_mclaren { get; set; } = "tokens/token_carscore_amp_mclaren.png";
		public static string token_carscore_amp_mercedes { get; set; } = "tokens/token_carscore_amp_mercedes.png";
		public static string token_carscore_amp_mitsubishi { get; set; } = "tokens/token_carscore_amp_mitsubishi.png";
		public static string token_carscore_amp_nissan { get; set; } = "tokens/token_carscore_amp_nissan.png";
		public static string token_carscore_amp_porsche { get; set; } = "tokens/token_carscore_amp_porsche.png";
		public static string token_carscore_amp_subaru { get; set; } = "tokens/token_carscore_amp_subaru.png";
		public static string token_carscore_amp_toyota { get; set; } = "tokens/token_carscore_amp_toyota.png";
		public static string token_carscore_amp_volkswagen { get; set; } = "tokens/token_carscore_amp_volkswagen.png";
		public static string token_chassis { get; set; } = "tokens/token_chassis.png";
		/// <summary>
		/// A _keys token for one specific model, placed right after token_chassis; three more such
		/// model _keys entries appear further down, and token_currency_keys is a separate file with
		/// its own path.
		/// </summary>
		public static string token_chevrolet_chevelle_ss_454_hardtop_coupe_keys { get; set; } = "tokens/token_chevrolet_chevelle_ss_454_hardtop_coupe_keys.png";
		public static string token_chrome { get; set; } = "tokens/token_chrome.png";
		public static string token_circuitboard { get; set; } = "tokens/token_circuitboard.png";
		public static string token_claw { get; set; } = "tokens/token_claw.png";
		public static string token_clutch { get; set; } = "tokens/token_clutch.png";
		public static string token_computerchip { get; set; } = "tokens/token_computerchip.png";
		public static string token_controlpanel { get; set; } = "tokens/token_controlpanel.png";
		public static string token_coolant { get; set; } = "tokens/token_coolant.png";
		public static string token_cruisecontrol { get; set; } = "tokens/token_cruisecontrol.png";
		/// <summary>
		/// The token_currency_ entries run from here to token_currency_xp, twelve properties each
		/// naming its own file. Apart from the shared prefix, nothing groups them.
		/// </summary>
		public static string token_currency_bpcurrency { get; set; } = "tokens/token_currency_bpcurrency.png";
		public static string token_currency_hardcurrency { get; set; } = "tokens/token_currency_hardcurrency.png";
		public static string token_currency_keys { get; set; } = "tokens/token_currency_keys.png";
		public static string token_currency_level { get; set; } = "tokens/token_currency_level.png";
		public static string token_currency_racexp { get; set; } = "tokens/token_currency_racexp.png";
		public static string token_currency_softcurrency { get; set; } = "tokens/token_currency_softcurrency.png";
		/// <summary>
		/// Four speed_control ticket variants, random, sport, street and super, each with its own
		/// path; sport, street and super recur in the three speed_control helmet entries further
		/// down, and there is no random helmet entry.
		/// </summary>
		public static string token_currency_speed_control_random_ticket { get; set; } = "tokens/token_currency_speed_control_random_ticket.png";
		public static string token_currency_speed_control_sport_ticket { get; set; } = "tokens/token_currency_speed_control_sport_ticket.png";
		public static string token_currency_speed_control_street_ticket { get; set; } = "tokens/token_currency_speed_control_street_ticket.png";
		public static string token_currency_speed_control_super_ticket { get; set; } = "tokens/token_currency_speed_control_super_ticket.png";
		public static string token_currency_trophy { get; set; } = "tokens/token_currency_trophy.png";
		public static string token_currency_xp { get; set; } = "tokens/token_currency_xp.png";
		public static string token_doorframe { get; set; } = "tokens/token_doorframe.png";
		public static string token_drivetrain { get; set; } = "tokens/token_drivetrain.png";
		public static string token_ebrake { get; set; } = "tokens/token_ebrake.png";
		public static string token_ecu { get; set; } = "tokens/token_ecu.png";
		public static string token_engineblock { get; set; } = "tokens/token_engineblock.png";
		/// <summary>
		/// token_ev_sc_level, _score and _xp have file names distinct from token_currency_level and
		/// token_currency_xp above, so replacing one of these images leaves its currency
		/// counterpart unchanged.
		/// </summary>
		public static string token_ev_sc_level { get; set; } = "tokens/token_ev_sc_level.png";
		public static string token_ev_sc_score { get; set; } = "tokens/token_ev_sc_score.png";
		public static string token_ev_sc_xp { get; set; } = "tokens/token_ev_sc_xp.png";
		public static string token_event_tools_randomreward { get; set; } = "tokens/token_event_tools_randomreward.png";
		public static string token_exhaust { get; set; } = "tokens/token_exhaust.png";
		public static string token_exhaustmanifold { get; set; } = "tokens/token_exhaustmanifold.png";
		public static string token_fabric { get; set; } = "tokens/token_fabric.png";
		public static string token_fender { get; set; } = "tokens/token_fender.png";
		public static string token_fuel_tank { get; set; } = "tokens/token_fuel_tank.png";
		public static string token_gaspedal { get; set; } = "tokens/token_gaspedal.png";
		public static string token_gearbox { get; set; } = "tokens/token_gearbox.png";
		public static string token_gearshift { get; set; } = "tokens/token_gearshift.png";
		public static string token_glass { get; set; } = "tokens/token_glass.png";
		public static string token_glassmold { get; set; } = "tokens/token_glassmold.png";
		public static string token_headlights { get; set; } = "tokens/token_headlights.png";
		public static string token_intake { get; set; } = "tokens/token_intake.png";
		public static string token_laminate { get; set; } = "tokens/token_laminate.png";
		public static string token_laminatepanel { get; set; } = "tokens/token_laminatepanel.png";
		public static string token_lead { get; set; } = "tokens/token_lead.png";
		public static string token_lubricant { get; set; } = "tokens/token_lubricant.png";
		public static string token_moldingmix { get; set; } = "tokens/token_moldingmix.png";
		public static string token_muffler { get; set; } = "tokens/token_muffler.png";
		public static string token_neon { get; set; } = "tokens/token_neon.png";
		public static string token_parkingsensor { get; set; } = "tokens/token_parkingsensor.png";
		public static string token_plastic { get; set; } = "tokens/token_plastic.png";
		/// <summary>
		/// The model _keys tokens are spread through the list by name, one after token_chassis,
		/// this one after token_plastic, and two after token_unlock_icon_event, so finding them all
		/// means searching for the _keys suffix.
		/// </summary>
		public static string token_porsche_carrera_gt_keys { get; set; } = "tokens/token_porsche_carrera_gt_keys.png";
		public static string token_powersteering { get; set; } = "tokens/token_powersteering.png";
		public static string token_racingseat { get; set; } = "tokens/token_racingseat.png";
		public static string token_racingtire { get; set; } = "tokens/token_racingtire.png";
		public static string token_radiator { get; set; } = "tokens/token_radiator.png";
		public static string token_radio { get; set; } = "tokens/token_radio.png";
		public static string token_relay { get; set; } = "tokens/token_relay.png";
		public static string token_rims { get; set; } = "tokens/token_rims.png";
		public static string token_rubber { get; set; } = "tokens/token_rubber.png";
		public static string token_seat { get; set; } = "tokens/token_seat.png";
		public static string token_sensor { get; set; } = "tokens/token_sensor.png";
		public static string token_sheetmetal { get; set; } = "tokens/token_sheetmetal.png";
		public static string token_shiftknob { get; set; } = "tokens/token_shiftknob.png";
		public static string token_silver { get; set; } = "tokens/token_silver.png";
		public static string token_sparkplug { get; set; } = "tokens/token_sparkplug.png";
		/// <summary>
		/// Three helmet paths for sport, street and super, matching by word the three non-random
		/// speed_control ticket entries above.
		/// </summary>
		public static string token_speed_control_sport_helmet { get; set; } = "tokens/token_speed_control_sport_helmet.png";
		public static string token_speed_control_street_helmet { get; set; } = "tokens/token_speed_control_street_helmet.png";
		public static string token_speed_control_super_helmet { get; set; } = "tokens/token_speed_control_super_helmet.png";
		public static string token_spoiler { get; set; } = "tokens/token_spoiler.png";
		public static string token_spring { get; set; } = "tokens/token_spring.png";
		public static string token_steel { get; set; } = "tokens/token_steel.png";
		public static string token_steeringwheel { get; set; } = "tokens/token_steeringwheel.png";
		public static string token_suspension { get; set; } = "tokens/token_suspension.png";
		public static string token_thermosensor { get; set; } = "tokens/token_thermosensor.png";
		public static string token_titanium { get; set; } = "tokens/token_titanium.png";
		/// <summary>
		/// The carunlock tools pair a letter with 1, giving six entries a1, b1, c1, d1, r1 and s1,
		/// each letter with only the 1 variant. Code choosing one from a letter appends 1 and reads
		/// the matching property, e.g. letter c gives token_tool_carunlock_c1 and
		/// tokens/token_tool_carunlock_c1.png.
		/// </summary>
		public static string token_tool_carunlock_a1 { get; set; } = "tokens/token_tool_carunlock_a1.png";
		public static string token_tool_carunlock_b1 { get; set; } = "tokens/token_tool_carunlock_b1.png";
		public static string token_tool_carunlock_c1 { get; set; } = "tokens/token_tool_carunlock_c1.png";
		public static string token_tool_carunlock_d1 { get; set; } = "tokens/token_tool_carunlock_d1.png";
		public static string token_tool_carunlock_r1 { get; set; } = "tokens/token_tool_carunlock_r1.png";
		public static string token_tool_carunlock_s1 { get; set; } = "tokens/token_tool_carunlock_s1.png";
		/// <summary>
		/// Upgrade tools 1 to 4 are four separate properties with no indexer or lookup method, so a
		/// level outside 1..4 has no path here. A level of 3 maps to token_tool_carupgrade_3 and
		/// tokens/token_tool_carupgrade_3.png.
		/// </summary>
		public static string token_tool_carupgrade_1 { get; set; } = "tokens/token_tool_carupgrade_1.png";
		public static string token_tool_carupgrade_2 { get; set; } = "tokens/token_tool_carupgrade_2.png";
		public static string token_tool_carupgrade_3 { get; set; } = "tokens/token_tool_carupgrade_3.png";
		public static string token_tool_carupgrade_4 { get; set; } = "tokens/token_tool_carupgrade_4.png";
		/// <summary>
		/// The cleaning series has five levels where the upgrade and expansion series have four, so
		/// one level bound shared across these series would either miss token_tool_cleaning_5 or
		/// run past the end of the others.
		/// </summary>
		public static string token_tool_cleaning_1 { get; set; } = "tokens/token_tool_cleaning_1.png";
		public static string token_tool_cleaning_2 { get; set; } = "tokens/token_tool_cleaning_2.png";
		public static string token_tool_cleaning_3 { get; set; } = "tokens/token_tool_cleaning_3.png";
		public static string token_tool_cleaning_4 { get; set; } = "tokens/token_tool_cleaning_4.png";
		public static string token_tool_cleaning_5 { get; set; } = "tokens/token_tool_cleaning_5.png";
		/// <summary>
		/// Expansion tools run 1 to 4, the same range as the upgrade series above, each level its
		/// own property and file.
		/// </summary>
		public static string token_tool_expansion_1 { get; set; } = "tokens/token_tool_expansion_1.png";
		public static string token_tool_expansion_2 { get; set; } = "tokens/token_tool_expansion_2.png";
		public static string token_tool_expansion_3 { get; set; } = "tokens/token_tool_expansion_3.png";
		public static string token_tool_expansion_4 { get; set; } = "tokens/token_tool_expansion_4.png";
		/// <summary>
		/// Storage tools combine a digit and a letter, 1a to 2c, six entries. Their files live
		/// under tokens/, not under the storage/ folder the storage class points into, so moving
		/// that folder does not touch these paths.
		/// </summary>
		public static string token_tool_storage_1a { get; set; } = "tokens/token_tool_storage_1a.png";
		public static string token_tool_storage_1b { get; set; } = "tokens/token_tool_storage_1b.png";
		public static string token_tool_storage_1c { get; set; } = "tokens/token_tool_storage_1c.png";
		public static string token_tool_storage_2a { get; set; } = "tokens/token_tool_storage_2a.png";
		public static string token_tool_storage_2b { get; set; } = "tokens/token_tool_storage_2b.png";
		public static string token_tool_storage_2c { get; set; } = "tokens/token_tool_storage_2c.png";
		public static string token_torquelimiter { get; set; } = "tokens/token_torquelimiter.png";
		public static string token_tubing { get; set; } = "tokens/token_tubing.png";
		public static string token_turbocharger { get; set; } = "tokens/token_turbocharger.png";
		/// <summary>
		/// Unlike reward_icon_event and upgrade_icon_event in the tle class, which sit under tle/,
		/// this event icon sits under tokens/.
		/// </summary>
		public static string token_unlock_icon_event { get; set; } = "tokens/token_unlock_icon_event.png";
		/// <summary>
		/// The last two model _keys entries; with the two earlier ones that makes four model keys
		/// tokens besides token_currency_keys.
		/// </summary>
		public static string token_volkswagen_beetle_keys { get; set; } = "tokens/token_volkswagen_beetle_keys.png";
		public static string token_volkswagen_xl_sport_concept_keys { get; set; } = "tokens/token_volkswagen_xl_sport_concept_keys.png";
		public static string token_weightmodkit { get; set; } = "tokens/token_weightmodkit.png";
		/// <summary>
		/// A new token image follows the same form as this entry: a public static string property
		/// whose value is tokens/ plus the file name, with the file name matching the identifier
		/// unless it holds a character, such as a hyphen, that an identifier cannot.
		/// </summary>
		public static string token_wire_harnesskit { get; set; } = "tokens/token_wire_harnesskit.png";
	}
}
